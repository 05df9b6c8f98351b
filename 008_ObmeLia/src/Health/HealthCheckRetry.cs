using System.Timers;
using ObmeLia.Command;
using ObmeLia.Logging;
using Timer = System.Timers.Timer;

namespace ObmeLia.Health
{
    /// <summary>
    /// While a health check for a report command runs, the timer made here tells the service once,
    /// after a while, that the check is still going: it posts an abbreviated report marked as
    /// retrying, so the service keeps waiting for the full one. The caller enables the timer for
    /// the length of the check.
    /// </summary>
    public static class HealthCheckRetry
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(HealthCheckRetry).FullName);

        /// <summary>
        /// How long a check may run before the service is told it is still going.
        /// </summary>
        private const double RetryNoticeDelayInMillis = 10 * 1000;

        public static Timer CreateHealthCheckRetryTimer(HealthReportCommand command, IDeviceHealthReporter reporter)
        {
            var timer = new Timer(RetryNoticeDelayInMillis) { AutoReset = false };
            timer.Elapsed += async (_, _) =>
            {
                try
                {
                    var data = new HealthCheckData(command.TransactionID.ToString(), command.BrowserLabel,
                        command.BrowserVersion, command.BrowserProcessName, reporter.PerformAbbreviatedHealthCheck())
                    {
                        IsHealthCheckRetrying = true
                    };
                    await reporter.ReportHealthData(command.ServiceUri, data);
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to report that the health check is still running", ex);
                }
            };
            return timer;
        }
    }
}
