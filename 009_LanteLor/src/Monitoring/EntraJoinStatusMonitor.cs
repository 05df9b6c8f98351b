/*
 * Tracks whether the machine is joined to Entra ID and keeps the Redux store's AppState in step
 * with it. Start runs one check against the registry tenant id, then starts a WMI watcher on that
 * registry value so that each change reruns the same check. The check compares the registry value
 * with the cached _tenantId. Only when they differ does it query the system service and dispatch a
 * join or not-joined action through the injected dispatcher delegate. Disposing stops and releases
 * the watcher.
 */
using ObmeLia.Health.Identifiers;
using ObmeLia.Logging;
using ObmeLia.Monitoring;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using Redux;
using System;
using System.Management;
using System.Reactive;
using System.Threading.Tasks;
using LanteLor.Delegates;
using LanteLor.State;
using LanteLor.State.Actions;

namespace LanteLor.Monitoring
{
    public class EntraJoinStatusMonitor : IContinuousMonitor
    {
        private static readonly ILog Log = LogManager.GetLogger<EntraJoinStatusMonitor>();

        private readonly IManagementEventWatcherFactory _managementEventWatcherFactory;
        private readonly IStore<AppState> _store;
        private readonly ISystemService _systemService;
        private readonly IRegistryService _registryService;
        private readonly DispatcherInvoke<IAction> _dispatcherInvoke;

        private IManagementEventWatcher _entraJoinCheckWatcher;
        /// <summary>
        /// Last tenant id the check accepted; null means not joined or not yet checked, and it is
        /// what each registry read is compared against.
        /// </summary>
        private Guid? _tenantId;

        public EntraJoinStatusMonitor(
            IManagementEventWatcherFactory managementEventWatcherFactory,
            IStore<AppState> store,
            ISystemService systemService,
            IRegistryService registryService,
            DispatcherInvoke<IAction> dispatcherInvoke
            )
        {
            _managementEventWatcherFactory = managementEventWatcherFactory;
            _store = store;
            _systemService = systemService;
            _registryService = registryService;
            _dispatcherInvoke = dispatcherInvoke;
        }

        public void Dispose()
        {
            // Stops before disposing; the null-conditional covers a watcher that was never created
            // because Start was not called or CreateWmiObserver threw.
            _entraJoinCheckWatcher?.Stop();
            _entraJoinCheckWatcher?.Dispose();
            Log.Info($"EntraJoinStatusMonitor Disposed");
        }

        public Task Start()
        {
            Log.Info($"Starting Entra Join Monitor");
            // On first start _tenantId is null, so an absent registry value compares equal and
            // CheckStatus returns false; this branch then marks the device not joined, as it does
            // when the status query fails.
            if (!CheckStatus())
            {
                CancelEntraJoinMonitoring();
            }

            StartWmiObserver();

            Log.Info($"Started!");
            return Task.CompletedTask;
        }

        private void StartWmiObserver()
        {
            try
            {
                _entraJoinCheckWatcher = CreateWmiObserver();
                // If Start throws after the assignment, the field still holds the watcher, so
                // Dispose will release it.
                _entraJoinCheckWatcher.Start();
            }
            catch (Exception wmiExecption)
            {
                Log.ErrorAndReport($"unable to look for Entra join status via Management Events, This might be due to a WMI issues, falling back to canceling monitoring", wmiExecption);
                CancelEntraJoinMonitoring();
            }
        }

        private bool CheckStatus()
        {
            var registryTenantId = RegistryUtilities.GetEntraTenantId(_registryService);

            // Nullable Guid equality holds when both are null or both hold the same value; an
            // unchanged value returns false without querying the system service.
            if (registryTenantId != _tenantId)
            {
                Log.Info("Entra Join TenantId Registry Key Changed");

                if (!registryTenantId.HasValue)
                {
                    Log.Info("Entra Join TenantId Registry Key not present, device is not joined");
                    CancelEntraJoinMonitoring();
                    return true;
                }

                Log.Info($"Checking Entra Join Status");
                var entraStatus = _systemService.GetEntraJoinStatus();
                if (entraStatus == null)
                {
                    Log.WarnAndReport("Unable to retrieve Entra Join Status");
                    // _tenantId is left as it was, so the next registry event compares against the
                    // old value and retries the query.
                    return false;
                }

                Log.Debug("Entra Join Status retrieved, updating state");
                // Caches the tenant id reported by the status service, not the registry read;
                // later checks compare the registry against this value.
                _tenantId = entraStatus.TenantId;
                _dispatcherInvoke(() => UpdateStateWithEntraStatus(entraStatus));
                return true;
            }

            return false;
        }

        private IManagementEventWatcher CreateWmiObserver()
        {
            // https://stackoverflow.com/questions/377379/wmi-event-watcher-in-net-see-new-process-using-managementeventwatcher
            var query = "SELECT * FROM RegistryValueChangeEvent " +
                        "WHERE hive='HKEY_LOCAL_MACHINE' " +
                        "AND keypath='" +
                        @"SYSTEM\CurrentControlSet\Control\CloudDomainJoin\JoinInfo\{929efd76-87a2-44a4-b8e4-2c192cf27c28}".Replace(@"\", @"\\") +
                        "' AND valuename='TenantId'";

            return _managementEventWatcherFactory.GetWatcher(
                new WqlEventQuery(query),
                OnJoinRegistryChanged
            );
        }

        private void OnJoinRegistryChanged(object sender, EventArrivedEventArgs _)
        {
            Log.Debug("Entra Join WMI Observer Saw Registry Changes, Checking for Status");
            // The result is ignored, so an unchanged value or a failed status query dispatches
            // nothing for this event.
            CheckStatus();
        }
        
        /// <summary>
        /// Sets the tenant id to null and dispatches an EntraNotJoinedAction to update the state to indicate that the device is not joined
        /// </summary>
        private void CancelEntraJoinMonitoring()
        {
            _tenantId = null;
            _dispatcherInvoke(
                () => _store.Dispatch(
                    new EntraNotJoinedAction()));
        }

        private IAction UpdateStateWithEntraStatus(EntraIdentifiers entraIdentifiers)
        {
            // Returns the result of the store's Dispatch to the dispatcher delegate that invoked
            // it.
            return _store.Dispatch(
                    new EntraJoinAction { Identifiers = entraIdentifiers });
        }
    }
}
