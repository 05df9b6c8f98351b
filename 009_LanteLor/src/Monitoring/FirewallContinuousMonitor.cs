/*
 * Tracks whether the Windows firewall is enabled and keeps that value in the app's Redux store.
 * Start reads the current state once, then opens a WMI watcher for changes to two registry values
 * under HKEY_LOCAL_MACHINE. Each change event re-reads the state and dispatches a
 * FirewallStateChangeAction only when it differs from the stored one. Dispose stops and disposes
 * the watcher and resets the stored state to null, as does a failure to create or start the
 * watcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using LanteLor.State;
using LanteLor.State.Actions;
using ObmeLia;
using ObmeLia.Firewall;
using ObmeLia.Logging;
using ObmeLia.Monitoring;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using Redux;

namespace LanteLor.Monitoring
{
    public class FirewallContinuousMonitor : IContinuousMonitor, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger<FirewallContinuousMonitor>();

        private readonly IFirewallManager _firewallManager;
        private readonly IRegistryService _registryService;
        private readonly IManagementEventWatcherFactory _managementEventWatcherFactory;
        private readonly IStore<AppState> _store;

        /// <summary>
        /// Each entry is a full registry path; CreateFirewallEventWatcher splits it at its last
        /// backslash into key path and value name.
        /// </summary>
        private readonly List<string> _watchers = new List<string>()
        {
            Win32Constants.WindowsFirewallProfileChangedEvent,
            Win32Constants.PrivateInstanceNotificationProcessFirewall
        };

        /// <summary>
        /// Stays null when Start never ran or the factory threw, which StopFirewallStatusWatcher
        /// checks for.
        /// </summary>
        private IManagementEventWatcher _managementEventWatcher;

        public FirewallContinuousMonitor(IRegistryService registryService, IFirewallManager firewallManager,
            IManagementEventWatcherFactory managementEventWatcherFactory, IStore<AppState> store)
        {
            _registryService = registryService;
            _firewallManager = firewallManager;
            _managementEventWatcherFactory = managementEventWatcherFactory;
            _store = store;
        }

        public Task Start()
        {
            Log.Info("Starting to monitor the firewall");
            // Reading before watching gives the store a value even if no change event ever
            // arrives.
            SetFirewallState();
            StartFirewallStatusWatcher();
            Log.Info("Start monitoring the firewall");
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            Log.Info("Stopping to monitor the firewall");
            StopFirewallStatusWatcher();
            ClearFirewallState();
            Log.Info("Stop monitoring the firewall");
        }

        private void StartFirewallStatusWatcher()
        {
            try
            {
                _managementEventWatcher = CreateFirewallEventWatcher();
                _managementEventWatcher.Start();
            }
            catch (Exception ex)
            {
                Log.ErrorAndReport("Failed to wmi listener to check for up to date healthcheck results.", ex);
                // Without a working watcher the value read in Start could go stale, so it is reset
                // to null rather than kept.
                ClearFirewallState();
            }
        }

        private void StopFirewallStatusWatcher()
        {
            if (_managementEventWatcher != null)
            {
                _managementEventWatcher.Stop();
                _managementEventWatcher.Dispose();
            }
        }

        private IManagementEventWatcher CreateFirewallEventWatcher()
        {
            // Each watcher is a key path and its value name, e.g. "...\Epoch2\Epoch2".
            var condition = string.Join(" OR ", _watchers.Select(s => "(KeyPath='" + s.Substring(0, s.LastIndexOf('\\')).Replace("\\", "\\\\") +
                                                                      "' AND ValueName='" + s.Substring(s.LastIndexOf('\\') + 1) + "')"));
            // Backslashes in key paths are doubled because WQL string literals use backslash as an
            // escape; the OR-joined clauses let a change to any listed value raise an event.
            var query = $"SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND ({condition})";
            return _managementEventWatcherFactory.GetWatcher(new WqlEventQuery(query),
                OnFirewallEvent);
        }

        private void OnFirewallEvent(object sender, EventArrivedEventArgs e)
        {
            Log.Debug("Firewall event received");
            // Repeated events for the same state end in SetFirewallState's early return, so they
            // dispatch nothing.
            SetFirewallState();
        }

        private void SetFirewallState()
        {
            var isFirewallEnabled =
                FirewallUtilities.IsFirewallEnabled(_firewallManager, _registryService);

            // check if we don't have duplicated events
            var previousState = _store.GetState().ContinuousHealthState.IsFirewallEnabled;
            // The stored value can be null after ClearFirewallState, so the first read after a
            // reset always differs and dispatches, e.g. null versus true.
            if (isFirewallEnabled == previousState)
            {
                return;
            }

            Log.Info($"Set firewall state {isFirewallEnabled}");
            var action = new FirewallStateChangeAction(isFirewallEnabled);
            _store.Dispatch(action);
        }

        private void ClearFirewallState()
        {
            // Null is the same value that Dispose and a failed watcher start leave in the store.
            var action = new FirewallStateChangeAction(null);

            _store.Dispatch(action);
        }
    }
}
