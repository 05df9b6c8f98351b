/*
 * Detects an MSIX-packaged AI agent for one user. Detect checks that a package family name and
 * user SID are present, looks up the package through IPackageService, and stores its version. It
 * then gathers running sessions through the base class and returns them with the version. The
 * Matches override accepts a process whose package family name equals the configured one, ignoring
 * case. SessionVersion returns the version stored by Detect, so it is null until a package has
 * been found.
 */
using System;
using System.Collections.Generic;
using ObmeLia.Configuration.Agents.AiAgents;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Health.Agents.AiAgents;

/// <summary>
/// Detects MSIX/Store-packaged AI agents. Installation is reported via the package service
/// for the given user, and matching AI agent processes are identified by resolving their
/// package family name.
/// </summary>
public class MsixDetectionStrategy : AiAgentDetectionStrategyBase {

	private readonly IPackageService _packageService;
	private static readonly ILog _logger = LogManager.GetLogger<MsixDetectionStrategy>();
	/// <summary>
	/// Written only when a package is found, so a later failed lookup leaves the earlier version in
	/// place.
	/// </summary>
	private string? _installedVersion;

	public MsixDetectionStrategy(
			AiAgentStrategyDefinition strategy,
			string apiLabel,
			IPackageService packageService,
			Func<IReadOnlyList<IProcess>> runningProcesses,
			IProcessService processService,
			Func<DateTime>? getNow = null)
			: base(strategy, apiLabel, runningProcesses, processService, getNow) {
		_packageService = packageService;
	}

	protected override bool DefaultCollapseProcessTree => true;

	public override AiAgent? Detect(string? userSid) {
		// A missing package name is a configuration problem, so it is reported as well as logged;
		// a missing SID only logs a warning.
		if(string.IsNullOrEmpty(_strategy.PackageName)) {
			var message = $"Skipping MSIX strategy for agent '{_apiLabel}' due to missing package family name";
			ErrorReportingUtilities.ReportError(message);
			_logger.Error(message);
			return null;
		}

		if(string.IsNullOrEmpty(userSid)) {
			_logger.Warn($"Skipping MSIX strategy for agent '{_apiLabel}' because no user SID was provided");
			return null;
		}

		// The null-forgiving operators hold because both values were checked just above.
		IPackage? package = _packageService.GetPackageByFamilyNameForUser(
				_strategy.PackageName!, userSid!);

		if(package == null) {
			return null;
		}

		_installedVersion = package.Version.ToString();

		var sessions = FindRunningSessions(_installedVersion, userSid);
		return new AiAgent(_apiLabel, _installedVersion, sessions);
	}

	protected override string? SessionVersion(IProcess process) {
		return _installedVersion;
	}

	protected override bool Matches(IProcess process) {
		try {
			// Any exception from the lookup is logged and counted as a non-match, so one process
			// cannot stop the others from being checked.
			return string.Equals(_processService.GetPackageFamilyNameFromProcessId(process.Id),
					_strategy.PackageName, StringComparison.OrdinalIgnoreCase);
		} catch(Exception exception) {
			_logger.Warn($"Skipping pid {process.Id} while matching package family name for agent '{_apiLabel}'", exception);
			return false;
		}
	}
}
