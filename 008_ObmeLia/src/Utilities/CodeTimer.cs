using System.Diagnostics;
using ObmeLia.Logging;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Times a block and, on dispose, logs the duration and reports it to the metric reporter if
    /// one is given.
    /// </summary>
    public class CodeTimer : IDisposable
    {
        private readonly ILog _logger;
        private readonly string _operation;
        private readonly IMetricReporter _metricReporter;
        private readonly MetricKey _metricKey;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public CodeTimer(ILog logger, string operation)
        {
            _logger = logger;
            _operation = operation;
        }

        public CodeTimer(ILog logger, IMetricReporter metricReporter, MetricKey metricKey) : this(logger, metricKey.Label)
        {
            _metricReporter = metricReporter;
            _metricKey = metricKey;
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            _logger.Debug($"Finished {_operation} in {_stopwatch.ElapsedMilliseconds} ms");
            _metricReporter?.ReportDuration(_metricKey.Key, _stopwatch.Elapsed.TotalMilliseconds);
        }
    }
}
