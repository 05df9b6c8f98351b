/*
 * Supplies the IMetricReporter implementation; each call returns a new SentryMetricReporter.
 */
namespace ObmeLia.Logging
{
	public static class MetricReporterFactory
	{
		public static IMetricReporter GetMetricReporter()
		{
			return new SentryMetricReporter();
		}
	}
}
