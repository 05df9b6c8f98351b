/*
 * Writes each reported duration to the debug log instead of recording it as a metric.
 */
namespace ObmeLia.Logging;

public class DebugMetricReporter : IMetricReporter
{
    private static readonly ILog _logger = LogManager.GetLogger<DebugMetricReporter>();

    public void ReportDuration(string key, double milliseconds)
    {
        _logger.Debug($"Duration metric suppressed for debug: {key} ({milliseconds}ms)");
    }
}
