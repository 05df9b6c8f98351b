/*
 * Sends device health reports to a service and records the outcome in Redux state.
 * ReportHealthCommand runs the PerformHealthCheck thunk, builds HealthCheckData from the command
 * plus the resulting HealthState, and tries a signed report. If signing throws, it falls back to
 * an unsigned report, and a retry timer stays enabled throughout. ReportBridgeHealth validates a
 * bridge request, collects check data straight from the reporter, attaches the bridge payload and
 * sends a signed report that must succeed. Both handlers update the update-version and
 * last-endpoint state, then dispatch ReportHealthAction on the UI thread.
 */
using System;
using System.Threading.Tasks;
using LanteLor.State.Actions;
using ObmeLia.Command;
using ObmeLia.Health;
using ObmeLia.SessionBridge.Messages;
using ObmeLia.Configuration;
using Action = System.Action;

namespace LanteLor.State
{
    public partial class ActionCreator : IActionCreator
    {
        private async Task ReportHealthCommand(HealthReportCommand healthReportCommand, Redux.Dispatcher reduxDispatch, Func<AppState> getState)
        {
            // The timer is created per call and disposed by the using block, even if a later step
            // throws.
            using (var retryTimer = HealthCheckRetry.CreateHealthCheckRetryTimer(healthReportCommand, _deviceHealthReporter))
            {
                retryTimer.Enabled = true;
                logger.Debug("");
                // PerformHealthCheck returns a function that is invoked at once with the
                // dispatcher and state getter. Awaiting it means the getState() read below sees
                // HealthState after the check has finished.
                await PerformHealthCheck(false, healthReportCommand.CommunicationScheme, healthReportCommand.HttpOrigin,
                    healthReportCommand.BrowserFilename, healthReportCommand.BrowserProcessOwner,
                    healthReportCommand.BrowserProcessUserSid, healthReportCommand.DesktopSessionKey,
                    healthReportCommand.BrowserProcessLookupTiming, healthReportCommand.BrowserProcessInfoLookupTiming,
                    healthReportCommand.BrowserProcessUserSidLookupTiming, healthReportCommand.CustomAgentsUrl,
                    healthReportCommand.CustomAgentsSha256, healthReportCommand.AKey, healthReportCommand.UKey)(reduxDispatch, getState);
                logger.Debug("");

                var healthCheckData = new HealthCheckData(healthReportCommand.TransactionID.ToString(),
                    healthReportCommand.OriginNonce, healthReportCommand.BrowserLabel, healthReportCommand.BrowserVersion,
                    healthReportCommand.BrowserProcessName, getState().HealthState.HealthCheckData);

                // The SSO user email is recorded only when a desktop session key is present.
                if (!string.IsNullOrEmpty(healthReportCommand.DesktopSessionKey))
                {
                    SetSsoUserEmail(healthReportCommand.AKey, healthReportCommand.SsoUserEmail);
                }

                var a = healthReportCommand.AKey;
                var u = healthReportCommand.UKey;
                var serviceUri = healthReportCommand.ServiceUri;
                DeviceHealthReportResult result = null;
                var exceptionThrown = false;

                // Any exception from the signed path is swallowed here and only sets the fallback
                // flag.
                try
                {
                    var healthCheckResultTask = _deviceHealthReporter.SignAndReportHealthData(serviceUri,
                        healthCheckData, a, u);
                    await healthCheckResultTask;
                    result = healthCheckResultTask.Result;
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (exceptionThrown)
                {
                    logger.Debug("");
                    // The unsigned fallback is not guarded, so its exception leaves the method
                    // before the timer is disabled.
                    var altTask = _deviceHealthReporter.ReportHealthData(serviceUri, healthCheckData);
                    await altTask;
                    result = altTask.Result;
                }

                retryTimer.Enabled = false;

                // The null-conditional passes null when no result object came back.
                UpdateAvailableUpdateVersionState(reduxDispatch, result?.AvailableUpdateVersion);
                UpdateLastEndpointHealthServHostState(reduxDispatch, serviceUri);
                logger.Debug("");

                DispatchToUIThread(() => reduxDispatch(new ReportHealthAction(healthReportCommand.TransactionID.ToString())));
            }
        }

        private async Task ReportBridgeHealth(HealthReportRequest healthReportRequest, Redux.Dispatcher reduxDispatch, Func<AppState> getState)
        {
            logger.Info("");

            // This rejects a null request as well as one missing its bridge report.
            if (healthReportRequest?.BridgeHostHealthReport == null)
            {
                throw new ArgumentException("");
            }

            if (healthReportRequest.ServiceUri == null)
            {
                throw new ArgumentException("");
            }

            var a = healthReportRequest.AKey;
            var u = healthReportRequest.UKey;
            var serviceUri = new UriBuilder(healthReportRequest.ServiceUri)
            {
                Path = Constants.SessionBridge.NestedCheckinPath
            }.Uri;

            // Only the HTTP origin is passed to the check; every other input is empty, false or
            // null.
            var collectedData = await _deviceHealthReporter.PerformHealthCheck("", false, null,
                healthReportRequest.HttpOrigin, null, null, null, null, null, null, null, null, null);

            var healthCheckData = new HealthCheckData(healthReportRequest.TransactionID.ToString(), null, null, null, null,
                collectedData)
            {
                BridgeHostSecurePayload = healthReportRequest.BridgeHostHealthReport
            };

            logger.Debug("" + serviceUri.AbsoluteUri);
            // There is no unsigned fallback here, so a signing failure propagates to the caller.
            var result = await _deviceHealthReporter.SignAndReportHealthData(serviceUri, healthCheckData, a, u);

            // The state is updated before the success check, so it changes even when the report is
            // then rejected.
            UpdateAvailableUpdateVersionState(reduxDispatch, result?.AvailableUpdateVersion);
            UpdateLastEndpointHealthServHostState(reduxDispatch, serviceUri);

            if (!result.Success)
            {
                throw new InvalidOperationException(string.Format("", result.StatusCode, result.ReasonPhrase));
            }

            logger.Info(string.Format("", result.StatusCode));
            // The action is dispatched only when the report succeeded.
            DispatchToUIThread(() => reduxDispatch(new ReportHealthAction(healthReportRequest.TransactionID.ToString())));
        }
    }
}
