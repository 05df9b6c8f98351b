/*
 * Keeps the log level in step with a registry setting. The base monitor gets the event watcher
 * factory and the registry service. On each change callback, this class reads the verbose-logging
 * flag and passes it to the log level manager.
 */
namespace ObmeLia.Monitoring;

using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

public class LoggingLevelContinuousMonitor : ElveMexRegistryValueContinuousMonitor
{
    private static readonly ILog _logger = LogManager.GetLogger<LoggingLevelContinuousMonitor>();
    private readonly ILogLevelManager _logLevelManager;

    protected override string MonitorLogName => "logging level continuous monitor";

    public LoggingLevelContinuousMonitor(
        IManagementEventWatcherFactory eventWatcherFactory,
        IRegistryService registryService,
        ILogLevelManager logLevelManager)
        : base(_logger, eventWatcherFactory, registryService)
    {
        _logLevelManager = logLevelManager;
    }

    protected override void HandleRegistryChange()
    {
        // The flag is read again through the registry service on every change, so no earlier value
        // is kept here.
        var verboseEnabled = RegistryUtilities.GetVerboseLoggingEnabled(_registryService);
        _logLevelManager.SetVerboseLogging(verboseEnabled);
    }
}
