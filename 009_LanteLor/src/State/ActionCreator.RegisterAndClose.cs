/*
 * Builds two asynchronous Redux thunks over the application state. One runs a health check, posts
 * its result (read back from state) to the server named in a register command, and then records
 * that server's offered update version and its URL in state. The other polls, for a bounded time,
 * until any running health check finishes, then dispatches the close action on the UI thread. Both
 * catch and log every exception rather than letting it escape the thunk.
 */
using LanteLor.State.Actions;
using Redux;
using ObmeLia.Command;
using ObmeLia.Enums;
using ObmeLia.Health;
using ObmeLia.Logging;
using System;
using System.Threading.Tasks;

namespace LanteLor.State
{
    public partial class ActionCreator : IActionCreator
    {
        public AsyncActionCreator<AppState> ReportHealth(RegisterCommand registerCommand)
        {
            return async (reduxDispatch, getState) =>
            {
                try
                {
                    // The health check is awaited first because the report reads its result back
                    // from state through getState(). OS update checks are skipped here, and the
                    // desktop session key is passed as null.
                    logger.Debug("Performing health check before reporting.");

                    // Perform the health check
                    await PerformHealthCheck(
                                checkForOsUpdates: false,
                                communicationScheme: registerCommand.CommunicationScheme,
                                httpOrigin: registerCommand.HttpOrigin,
                                browserFilename: registerCommand.BrowserFilename,
                                browserProcessOwner: registerCommand.BrowserProcessOwner,
                                browserProcessUserSid: registerCommand.BrowserProcessUserSid,
                                desktopSessionKey: null,
                                browserProcessLookupTiming: registerCommand.BrowserProcessLookupTiming,
                                browserProcessInfoLookupTiming: registerCommand.BrowserProcessInfoLookupTiming,
                                browserProcessUserSidLookupTiming: registerCommand.BrowserProcessUserSidLookupTiming
                            )(reduxDispatch, getState);

                    // Report the results
                    var endpointApiResult = await this._deviceHealthReporter.RegisterAndReportHealthData(
                        registerCommand.Url,
                        new HealthCheckData(
                            transactionId: registerCommand.TransactionId.ToString(),
                            nonce: registerCommand.OriginNonce,
                            browserLabel: registerCommand.BrowserLabel,
                            browserVersion: registerCommand.BrowserVersion,
                            browserProcessName: registerCommand.BrowserProcessName,
                            healthCheckResult: getState().HealthState.HealthCheckData
                        ),
                        registerCommand.AccountKey,
                        registerCommand.UserKey,
                        registerCommand.ComputerKey,
                        registerCommand.IsComputerPublicKeyMissing
                    );

                    // Update the state with the available update version from the server
                    UpdateAvailableUpdateVersionState(reduxDispatch, endpointApiResult?.AvailableUpdateVersion);

                    // Write the current endpoint health servhost to state.
                    UpdateLastEndpointHealthServHostState(reduxDispatch, registerCommand.Url);
                }
                catch (Exception e)
                {
                    // A failure in either the check or the report skips both state updates. The
                    // exception is logged and reported but not rethrown, so the thunk still
                    // completes. Account and user keys are redacted before they are logged.
                    logger.ErrorAndReport(
                        "Failed to report health for account " + LoggingUtilities.Redact(registerCommand.AccountKey)
                        + ", user " + LoggingUtilities.Redact(registerCommand.UserKey), e);
                }
            };
        }

        public AsyncActionCreator<AppState> CloseApplication(int closeAppRetryInterval, ApplicationState applicationState)
        {
            return async (reduxDispatch, getState) =>
            {
                try
                {
                    // The post-increment compares the old count. If no check is running, the loop
                    // exits at once with 0. If the check stops after 3 delays, the count is 3. If
                    // the check never ends, the loop delays 11 times and exits with 12.
                    int shutDownAttempts = 0;
                    while (getState().HealthState.PerformingHealthCheck && shutDownAttempts++ < 11)
                    {
                        logger.Debug("Waiting on health check to stop.");
                        // Task.Delay takes milliseconds, so the total wait is capped at about 11
                        // times closeAppRetryInterval.
                        await Task.Delay(closeAppRetryInterval);
                    }
                    logger.Debug("Stopping health check.");
                    // The close action is dispatched through the UI thread and carries the attempt
                    // count, whether or not the health check has actually stopped.
                    DispatchToUIThread(delegate
                    {
                        reduxDispatch(new CloseApplicationAction(shutDownAttempts, applicationState));
                    });
                }
                catch (Exception e)
                {
                    logger.ErrorAndReport("Failed to close application.", e);
                }
            };
        }
    }
}
