/*
 * Keeps the store's Bluetooth status in step with the machine by pairing a WMI event watcher with
 * a periodic poll, using the 10000 interval given to the base poller. The watcher only raises a
 * flag when a Bluetooth-class Plug and Play device changes. The next poll then reads the real
 * status through the status service and lowers the flag. OnStart creates and starts the watcher,
 * and OnStop stops and disposes it.
 */
using System;
using System.Management;
using System.Threading.Tasks;
using LanteLor.Delegates;
using LanteLor.State;
using LanteLor.State.Actions;
using ObmeLia.Enums;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Bluetooth;
using Redux;

namespace LanteLor.Monitoring
{
    public class BluetoothDeviceContinuousMonitor : ContinuousMonitorPoller
    {
        private static readonly ILog Logger = LogManager.GetLogger<BluetoothDeviceContinuousMonitor>();
        /// <summary>
        /// Starts true so the first poll reads the status before any device event has arrived;
        /// HandleEvent sets it and OnPoll clears it after each direct read.
        /// </summary>
        private bool _requiresEvent = true;
        private readonly IStore<AppState> _appStateStore;
        private readonly IManagementEventWatcherFactory _eventWatcherFactory;
        private readonly IBluetoothStatusService _bluetoothStatusService;
        private IManagementEventWatcher _stateChangeEventWatcher;
        private readonly DispatcherInvoke<IAction> _dispatcherInvoke;

        protected override string MonitorName => nameof(BluetoothDeviceContinuousMonitor);

        public BluetoothDeviceContinuousMonitor(
            IStore<AppState> appStateStore,
            IManagementEventWatcherFactory eventWatcherFactory,
            IBluetoothStatusService bluetoothStatusService,
            DispatcherInvoke<IAction> dispatcherInvoke,
            ITimer timer = null) : base(Logger, 10000, timer)
        {
            _appStateStore = appStateStore;
            _eventWatcherFactory = eventWatcherFactory;
            _bluetoothStatusService = bluetoothStatusService;
            _dispatcherInvoke = dispatcherInvoke;
        }

        protected override void OnStop()
        {
            // The null-conditional calls cover a stop that comes before any start, when no watcher
            // exists yet.
            _stateChangeEventWatcher?.Stop();
            _stateChangeEventWatcher?.Dispose();
        }

        protected override void OnStart()
        {
            AttachStateChangeWatcher();
        }

        protected override async Task OnPoll()
        {
            if (_requiresEvent)
            {
                Logger.Debug(
                    "Bluetooth event watch hasn't received an event - accessing bluetooth state directly"
                );
                await UpdateBluetoothAsync();
                // Lowered only after the read completes, so later polls skip the service until the
                // watcher reports another change.
                _requiresEvent = false;
            }
        }

        protected override void ClearState()
        {
            // A null status clears the Bluetooth entry; unlike UpdateBluetoothState, this
            // dispatches straight to the store rather than through the dispatcher delegate.
            var action = new BluetoothStateChangeAction(null);

            _appStateStore.Dispatch(action);
        }

        private void AttachStateChangeWatcher()
        {
            _stateChangeEventWatcher = GetStateChangeWatcher();
            _stateChangeEventWatcher.Start();
        }

        private IManagementEventWatcher GetStateChangeWatcher()
        {
            // WMI checks for modifications every 5 seconds (WITHIN 5) and matches only Plug and
            // Play entities whose PNPClass is Bluetooth, in the local root\cimv2 namespace.
            var source =
                "SELECT * FROM __InstanceModificationEvent WITHIN 5 WHERE TargetInstance ISA 'Win32_PnPEntity' AND TargetInstance.PNPClass = 'Bluetooth'";
            return _eventWatcherFactory.GetWatcher(
                new WqlEventQuery(
                    source),
                HandleEvent,
                new ManagementScope(
                    @"\\.\root\cimv2"
                )
            );
        }

        private void HandleEvent(object sender, EventArrivedEventArgs e)
        {
            // The event payload is ignored; any matching change just requests a fresh read on the
            // next poll.
            _requiresEvent = true;
        }

        private async Task UpdateBluetoothAsync()
        {
            var bluetoothStatus = await _bluetoothStatusService.GetStatus();
            var currentStatus = _appStateStore.GetState()
                                              .ContinuousHealthState.BluetoothStatus;
            // Comparing with the stored value avoids logging and dispatching an action when
            // nothing has changed.
            if (bluetoothStatus != currentStatus)
            {
                UpdateBluetoothState(bluetoothStatus);
            }
        }

        private void UpdateBluetoothState(BluetoothStatus bluetoothStatus)
        {
            Logger.Info($"Bluetooth state has changed, state is now: [{bluetoothStatus}]");
            var action = new BluetoothStateChangeAction(bluetoothStatus);
            _dispatcherInvoke(() => _appStateStore.Dispatch(action));
        }
    }
}
