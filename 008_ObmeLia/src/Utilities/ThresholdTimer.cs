using System.Diagnostics;
using ObmeLia.Logging;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Times a block: on dispose it stores the elapsed milliseconds in the wrapper and logs a
    /// warning when they exceed the threshold.
    /// </summary>
    public class ThresholdTimer : IDisposable
    {
        private const double DefaultThresholdMillis = 1000;

        private readonly ILog _logger;
        private readonly string _operation;
        private readonly ElapsedTimeWrapper _elapsed;
        private readonly double _thresholdMillis;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public ThresholdTimer(ILog logger, string operation, ElapsedTimeWrapper elapsed, double thresholdMillis = DefaultThresholdMillis)
        {
            _logger = logger;
            _operation = operation;
            _elapsed = elapsed;
            _thresholdMillis = thresholdMillis;
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            _elapsed.Millis = _stopwatch.ElapsedMilliseconds;
            if (_elapsed.Millis > _thresholdMillis)
            {
                _logger.Warn($"{_operation} took {_elapsed.Millis} ms (threshold {_thresholdMillis} ms)");
            }
        }
    }
}
