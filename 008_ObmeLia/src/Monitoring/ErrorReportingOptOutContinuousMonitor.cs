/*
 * Keeps error reporting in step with the registry setting. At start and on each watched change, it
 * reads whether reporting is enabled. It starts or stops reporting only when that value differs
 * from whether the Sentry SDK is currently enabled.
 */
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using Sentry;

namespace ObmeLia.Monitoring
{
	public class ErrorReportingOptOutContinuousMonitor : ElveMexRegistryValueContinuousMonitor
	{
		private static readonly ILog _logger = LogManager.GetLogger<ErrorReportingOptOutContinuousMonitor>();
		protected override string MonitorLogName => $"error reporting opt-out continuous monitor";

		public ErrorReportingOptOutContinuousMonitor(IManagementEventWatcherFactory eventWatcherFactory,
			IRegistryService registryService) : base(_logger, eventWatcherFactory, registryService)
		{
		}

		protected override void HandleRegistryChange()
		{
			var shouldReportErrors = RegistryUtilities.GetIsErrorReportingEnabled(_registryService);

			// Comparing with the SDK's live state means repeated events with an unchanged setting
			// do nothing.
			if (shouldReportErrors == SentrySdk.IsEnabled)
			{
				return;
			}

			if (shouldReportErrors)
			{
				ErrorReportingUtilities.InitializeErrorReporting();
			}
			else
			{
				ErrorReportingUtilities.StopErrorReporting();
			}
		}
	}
}
