/*
 * Reports duration metrics to Sentry as a random sample. ReportDuration returns early when the SDK
 * is disabled or the environment suppresses error reporting. Otherwise it emits a distribution
 * only when a random draw falls below CAPTURE_CHANCE.
 */
using System;
using Sentry;

namespace ObmeLia.Logging
{
    public class SentryMetricReporter : IMetricReporter
    {
        /// <summary>
        /// NextDouble returns a value in [0, 1), so this threshold keeps about one report in every
        /// thousand.
        /// </summary>
        const double CAPTURE_CHANCE = 0.001;
        private readonly Random _random = new Random();
        private readonly object _randomLock = new object();

        public void ReportDuration(string key, double milliseconds)
        {
            if (!SentrySdk.IsEnabled)
            {
                return;
            }

            if (ErrorReportingUtilities.IsErrorReportingSuppressedByEnv())
            {
                return;
            }

            if (NextSample() < CAPTURE_CHANCE)
            {
                SentrySdk.Metrics.EmitDistribution(key, milliseconds, MeasurementUnit.Duration.Millisecond);
            }
        }

        private double NextSample()
        {
            // System.Random is not thread-safe, and concurrent calls can corrupt its state, so
            // every draw goes through this lock.
            lock (_randomLock)
            {
                return _random.NextDouble();
            }
        }
    }
}
