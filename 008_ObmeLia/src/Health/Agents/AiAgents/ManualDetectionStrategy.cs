using ObmeLia.Configuration.Agents.AiAgents;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using System;
using System.Collections.Generic;
using System.IO;
using static ObmeLia.Configuration.Constants;

namespace ObmeLia.Health.Agents.AiAgents
{
    /// <summary>
    /// Detection strategy for agents whose executable lives at a fixed or user-profile-relative
    /// path rather than being installed/registered.
    /// Resolution order is: a fixed <c>AbsolutePath</c>, else the scanned user's profile (from
    /// the scanner-supplied SID) joined with <c>PathRelativeToUserHome</c>. With
    /// <c>symlink_path</c>, the final path of the resolved executable is what version and
    /// session-path matching are computed against.
    /// </summary>
    public class ManualDetectionStrategy : AiAgentDetectionStrategyBase
    {
        private readonly IFileService _fileService;

        private readonly IFilesystemService _filesystemService;

        private readonly IUserService _userService;

        private static readonly ILog _logger = LogManager.GetLogger<ManualDetectionStrategy>();

        private string _resolvedPath;

        private string _installedVersion;

        // Final path of the resolved executable, with links followed (symlink_path only).
        private string _expandedPath;

        // The directory prefix that groups the processes of one install into a session (symlink_path only).
        private string _sessionPrefix;

        public ManualDetectionStrategy(AiAgentStrategyDefinition strategy, string apiLabel,
            Func<IReadOnlyList<IProcess>> runningProcesses, IProcessService processService,
            IFileService fileService, IFilesystemService filesystemService, IUserService userService,
            Func<DateTime> getNow = null)
            : base(strategy, apiLabel, runningProcesses, processService, getNow)
        {
            _fileService = fileService;
            _filesystemService = filesystemService;
            _userService = userService;
        }

        /// <summary>
        /// Processes are not grouped under their parent, so each matching process is considered on
        /// its own.
        /// </summary>
        protected override bool DefaultCollapseProcessTree => false;

        public override AiAgent Detect(string userSid)
        {
            _resolvedPath = ResolveExecutablePath(userSid);

            if (string.IsNullOrEmpty(_resolvedPath))
                return null;

            // A configured path that is missing on this machine means not installed, so no agent
            // is reported rather than one with a null version.
            if (!_filesystemService.FileExists(_resolvedPath))
                return null;

            if (UsesSymlinkPath)
            {
                // Must run before ReadInstalledVersion and before sessions are matched, since both
                // read _expandedPath and _sessionPrefix, which are instance fields kept from the
                // last Detect call.
                _expandedPath = _filesystemService.GetFinalPath(_resolvedPath);
                _sessionPrefix = ComputeSessionPrefix(_expandedPath);
            }

            _installedVersion = NormalizeVersion(ReadInstalledVersion());

            // Run this all the time, even if version is null, to allow for sessions that might become "running" between scans.
            var runningSessions = FindRunningSessions(_installedVersion, userSid);

            return new AiAgent(_apiLabel, _installedVersion, runningSessions);
        }

        // With symlink_path, version lookups and session-path checks use the link target.
        private bool UsesSymlinkPath => _strategy.VersionStrategy == AiAgentVersionStrategy.SymlinkPath;

        protected override string SessionVersion(IProcess process)
        {
            // Direct installs: the version comes from the running process's file, falling back to the installed version.
            if (!UsesSymlinkPath)
                return NormalizeVersion(_processService.GetFileVersionFromProcess(process)) ?? _installedVersion;

            // Symlinked installs: the version is parsed from the path of the session's executable.
            string version = NormalizeVersion(ParseVersionFromPath(process.GetMainModuleFileName()));

            // A session path with no version-looking text takes the installed version instead.
            return version ?? _installedVersion;
        }

        private string ReadInstalledVersion()
        {
            // With symlink_path the version comes only from the link target path; VersionKey is
            // not consulted.
            if (UsesSymlinkPath)
                return ParseVersionFromPath(_expandedPath);

            switch (_strategy.VersionKey)
            {
                case AiAgentVersionKey.FileVersion:
                    return _fileService.GetFileVersionFromPath(_resolvedPath);

                // Any key other than FileVersion reads the product version.
                default:
                    return _fileService.GetProductVersionFromPath(_resolvedPath);
            }
        }

        private string ResolveExecutablePath(string userSid)
        {
            // Absolute path (when present) wins; otherwise join relative path with the scanned profile's user home.
            if (!string.IsNullOrEmpty(_strategy.AbsolutePath))
            {
                if (!string.IsNullOrEmpty(_strategy.PathRelativeToUserHome))
                {
                    string e = $"Manual strategy for agent '{_apiLabel}' has both absolute and relative path present in config. Ignoring relative path.";
                    ErrorReportingUtilities.ReportError(e);
                    _logger.Error(e);
                }

                return _strategy.AbsolutePath;
            }

            if (string.IsNullOrEmpty(_strategy.PathRelativeToUserHome))
            {
                string e = $"Skipping manual strategy for agent '{_apiLabel}' due to missing executable path";
                ErrorReportingUtilities.ReportError(e);
                _logger.Error(e);
                return null;
            }

            // A relative path cannot be resolved without knowing which user's profile to join it
            // to.
            if (string.IsNullOrEmpty(userSid))
            {
                ErrorReportingUtilities.ReportWarning($"Skipping manual strategy for agent because no user SID was provided");
                _logger.Warn($"Skipping manual strategy for agent '{_apiLabel}' because no user SID was provided");
                return null;
            }

            string profilePath = _userService.GetProfilePathForUserSid(userSid);

            // A SID that no longer resolves to a local profile means nothing to scan for.
            if (string.IsNullOrEmpty(profilePath))
            {
                string e = $"Could not resolve a profile directory for the scanned SID while detecting agent '{_apiLabel}'";
                ErrorReportingUtilities.ReportWarning(e);
                _logger.Warn(e);
                return null;
            }

            // Our config files use forward-slash paths, but target machine's path separator will be a standard backslash
            string relativePath = _strategy.PathRelativeToUserHome.Replace('/', Path.DirectorySeparatorChar);

            // Path.Combine returns relativePath alone if it is rooted, so a leading separator in
            // the config would drop the profile folder.
            return Path.Combine(profilePath, relativePath);
        }

        protected override bool Matches(IProcess process)
        {
            try
            {
                string processPath = process.GetMainModuleFileName();

                if (string.IsNullOrEmpty(processPath))
                    return false;

                if (UsesSymlinkPath)
                {
                    // A session is a process running out of the same install as the resolved exe:
                    // its executable path starts with the session prefix.
                    if (string.IsNullOrEmpty(_sessionPrefix))
                        return false;

                    // Case-insensitive because Windows paths are case-insensitive.
                    if (!processPath.StartsWith(_sessionPrefix, StringComparison.OrdinalIgnoreCase))
                        return false;

                    return MatchesConfiguredFilename(processPath);
                }

                // Direct install: main module must sit alongside the configured executable.
                if (!string.Equals(Path.GetDirectoryName(processPath), Path.GetDirectoryName(_resolvedPath), StringComparison.OrdinalIgnoreCase))
                    return false;

                return MatchesConfiguredFilename(processPath);
            }
            catch (Exception ex)
            {
                // Reading another process's main module can throw, for example for protected or
                // exited processes; such a process is treated as not matching so one failure does
                // not stop the scan.
                _logger.Warn($"Skipping pid {process.Id} while matching executable path for agent '{_apiLabel}'", ex);
                return false;
            }
        }

        // Matched by prefix rather than exact name.
        private bool MatchesConfiguredFilename(string processPath)
        {
            // Prefix match: a configured "tool.exe" accepts "tool.exe.bak" but not "tool.exe"
            // renamed to "tool2.exe"; a process whose name only shares the start still counts.
            return Path.GetFileName(processPath).StartsWith(Path.GetFileName(_resolvedPath), StringComparison.OrdinalIgnoreCase);
        }

        // The directory that groups a strategy's processes into one session: everything before the
        // first path segment that looks like a version; if no such segment appears (or it is the
        // first one), the path itself is used.
        private static string ComputeSessionPrefix(string resolvedPath)
        {
            if (string.IsNullOrEmpty(resolvedPath))
                return resolvedPath;

            string[] segments = resolvedPath.Split(Path.DirectorySeparatorChar);
            int found = Array.FindIndex(segments, c => Regexes.AiAgents.VersionPath.IsMatch(c));

            // Split uses only the platform separator, so with it as the backslash, a forward-slash
            // path stays one segment and falls back to the whole path. found is -1 when no segment
            // matches and 0 when the first does; both keep the whole path as the prefix.
            if (found > 0)
                return string.Join(Path.DirectorySeparatorChar.ToString(), segments, 0, found) + Path.DirectorySeparatorChar;

            return resolvedPath;
        }

        private static string ParseVersionFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            var match = Regexes.AiAgents.VersionPath.Match(path);

            if (!match.Success)
                return null;

            return match.Value;
        }

        // Reduces a version to "major.minor.build" (plus ".revision" when positive). A missing build
        // number (-1 per System.Version) is reported as 0.
        private static string NormalizeVersion(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
                return null;

            // Version.TryParse rejects suffixes like "1.2.3-beta", so such text is returned
            // trimmed but otherwise unchanged.
            if (!Version.TryParse(raw.Trim(), out Version version))
                // Unparseable; keep the raw text
                return raw.Trim();

            int build = version.Build >= 0 ? version.Build : 0;

            string newVersion = $"{version.Major}.{version.Minor}.{build}";

            if (version.Revision > 0)
                newVersion += $".{version.Revision.ToString()}";

            return newVersion;
        }
    }
}
