using System;
using System.Management;
using System.Threading.Tasks;
using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.Monitoring;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using Redux;

/// <summary>
///     System encryption status monitor
/// </summary>
public class EncryptionStatusMonitor : IContinuousMonitor, IDisposable
{
    private const string MonitorName = "EncryptionStatus continuous monitor";
    private static readonly ILog Logger = LogManager.GetLogger<EncryptionStatusMonitor>();
    private const long BitlockerDelayMS = 10000;

    private readonly IEncryptionStateService _encryptionStatusService;
    private readonly IManagementEventWatcherFactory _managementEventWatcherFactory;
    private readonly IStore<AppState> _store;

    private IManagementEventWatcher _bitlockerConversionStateWatcher;
    private bool _isStatusQueryRequest = false;

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="encryptionStatusService">Encryption status service</param>
    /// <param name="store">AppState redux store</param>
    /// <param name="managementEventWatcherFactory">Factory used to create WMI event watchers</param>
    public EncryptionStatusMonitor(IEncryptionStateService encryptionStatusService,
        IStore<AppState> store,
        IManagementEventWatcherFactory managementEventWatcherFactory)
    {
        _encryptionStatusService = encryptionStatusService;
        _store = store;
        _managementEventWatcherFactory = managementEventWatcherFactory;
    }

    /// <summary>
    ///     Starts the monitor. Sets up system event watching and triggers an initial encryption query
    /// </summary>
    /// <returns></returns>
    public async Task Start()
    {
        SetUpSystemEventWatcher();
        await QueryAndDispatchEncryptionStatus();
    }

    /// <summary>
    ///     Cleans up system event watcher and monitor resources
    /// </summary>
    public void Dispose()
    {
        _bitlockerConversionStateWatcher?.Stop();
        _bitlockerConversionStateWatcher?.Dispose();
        Logger.Info($"{MonitorName} stopped.");
    }

    /// <summary>
    ///     Creates a WQL query for BitLocker conversion state change events and begins watching for these events.
    ///     The query is polled within a 10 second interval.
    /// </summary>
    private void SetUpSystemEventWatcher()
    {
        var bitlockerConversionStateWatcher = new WqlEventQuery(
                "Win32_VolumeChangeEvent",
                TimeSpan.FromMilliseconds(BitlockerDelayMS),
                "EventType = 3");

        _bitlockerConversionStateWatcher = _managementEventWatcherFactory.GetWatcher(
            bitlockerConversionStateWatcher, BitlockerEventArrived, new ManagementScope(@"root\CIMV2"));

        _bitlockerConversionStateWatcher.Start();
    }

    /// <summary>
    ///     Handles WMI watcher events. Receiption of events triggers an asyncronous encryption
    ///     status query.
    /// </summary>
    /// <param name="sender">Watcher that triggered the event</param>
    /// <param name="eventArrivedEventArgs">Event data</param>
    private async void BitlockerEventArrived(object sender, EventArrivedEventArgs eventArrivedEventArgs)
    {
        await QueryAndDispatchEncryptionStatus();
    }


    /// <summary>
    ///     Queries the system encryption status and updates the app state
    /// </summary>
    private async Task QueryAndDispatchEncryptionStatus()
    {
        EncryptionStatus encryptionStatus = await _encryptionStatusService.GetEncryptionStatus();
        _store.Dispatch(new EncryptionStatusChangedAction(encryptionStatus));
    }
}
