/*
 * Base for monitors that react to values under one machine-wide and one per-user registry key.
 * Start calls the subclass's HandleRegistryChange once to apply the current values, then sets up
 * WMI registry-tree watchers that call it again on each change event. A watcher is made only for a
 * hive whose key returns a non-empty list of value names. Subclasses supply the log name and the
 * reaction and read values through _registryService. Dispose stops and releases whichever watchers
 * were created.
 */
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using Microsoft.Win32;
using System;
using System.Management;
using System.Security.Principal;
using System.Threading.Tasks;

namespace ObmeLia.Monitoring
{
	public abstract class ElveMexRegistryValueContinuousMonitor : IContinuousMonitor
	{
		private const string LocalMachineRegistryPath = RegistryUtilities.MachineRegistryKey;
		private const string CurrentUserRegistryPath = RegistryUtilities.UserRegistryKey;

		private readonly ILog _logger;
		private readonly IManagementEventWatcherFactory _eventWatcherFactory;

		private IManagementEventWatcher _localMachineEventWatcher;
		private IManagementEventWatcher _currentUserEventWatcher;

		private bool _isStarted;

		protected readonly IRegistryService _registryService;

		public ElveMexRegistryValueContinuousMonitor(ILog logger,
			IManagementEventWatcherFactory eventWatcherFactory,
			IRegistryService registryService)
		{
			_logger = logger;
			_eventWatcherFactory = eventWatcherFactory;
			_registryService = registryService;
			_isStarted = false;
		}

		public Task Start()
		{
			if (_isStarted)
			{
				return Task.CompletedTask;
			}

			_logger.Info($"Starting {MonitorLogName}");
			// Set before the work below, so a start that fails is not retried by later Start
			// calls.
			_isStarted = true;

			try
			{
				// Applies the current registry state first, since the watchers report only changes
				// made after they start.
				HandleRegistryChange();
				SetupRegistryEventWatcher();
				_logger.Info($"Started {MonitorLogName}");
			}
			catch (Exception e)
			{
				_logger.Error($"Failed to start {MonitorLogName}", e);
			}

			return Task.CompletedTask;
		}

		public void Dispose()
		{
			// The null-conditional calls cover watchers that were never created because their key
			// had no values or setup threw.
			_localMachineEventWatcher?.Stop();
			_localMachineEventWatcher?.Dispose();
			_currentUserEventWatcher?.Stop();
			_currentUserEventWatcher?.Dispose();
			_logger.Info($"Stopped {MonitorLogName}");
		}

		protected abstract string MonitorLogName { get; }
		protected abstract void HandleRegistryChange();

		private void SetupRegistryEventWatcher()
		{
			// WMI exposes the current user's hive under HKEY_USERS, keyed by the account SID, so
			// the per-user query puts the SID first in RootPath.
			var user = WindowsIdentity.GetCurrent().User.Value;
			// WQL string literals need each backslash doubled.
			var escapedPath = LocalMachineRegistryPath.Replace("\\", "\\\\");
			var escapedWowPath = CurrentUserRegistryPath.Replace("\\", "\\\\");
			var wqlLocal = $"SELECT * FROM RegistryTreeChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE' AND RootPath = '{escapedPath}'";
			var queryCurrentUser = $"SELECT * FROM RegistryTreeChangeEvent WHERE Hive='HKEY_USERS' AND RootPath='{user}\\\\{escapedWowPath}'";

			if (_registryService.GetSubkeyValueNames(RegistryHive.LocalMachine, RegistryView.Registry64, LocalMachineRegistryPath).Length != 0)
			{
				var localMachineEventQuery = new WqlEventQuery(wqlLocal);
				// A __ProviderArchitecture of 64 makes the registry provider use the 64-bit view,
				// which matches the Registry64 view checked above.
				ConnectionOptions localMachineConnectionOptions = new()
				{
					Context = { { "__ProviderArchitecture", 64 } }
				};
				ManagementScope localMachineScope = new("\\\\localhost\\root\\default", localMachineConnectionOptions);
				_localMachineEventWatcher = _eventWatcherFactory.GetWatcher(localMachineEventQuery, HandleEventArrived, localMachineScope);
				_localMachineEventWatcher.Start();
			}

			if (_registryService.GetSubkeyValueNames(RegistryHive.CurrentUser, RegistryView.Default, CurrentUserRegistryPath).Length != 0)
			{
				var currentUserEventQuery = new WqlEventQuery(queryCurrentUser);
				_currentUserEventWatcher = _eventWatcherFactory.GetWatcher(currentUserEventQuery, HandleEventArrived);
				_currentUserEventWatcher.Start();
			}
		}

		/// <summary>
		/// Both watchers call this for any change in their tree. The event details are ignored, and
		/// the subclass re-reads the registry.
		/// </summary>
		private void HandleEventArrived(object sender, EventArrivedEventArgs e)
		{
			_logger.Info("Change in a Valnovan Desktop registry key occurred");
			HandleRegistryChange();
		}
	}
}
