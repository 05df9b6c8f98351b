using LanteLor.State.Actions;
using ObmeLia;
using ObmeLia.Cde;
using ObmeLia.Command;
using ObmeLia.Communication;
using ObmeLia.Health;
using ObmeLia.Health.Plugins;
using ObmeLia.Logging;
using Redux;
using System;
using System.Threading.Tasks;
using System.Timers;
using static LanteLor.Core.Utils;

namespace LanteLor.State
{
    /// <summary>
    /// Implements the action creator interface.
    /// </summary>
    /// <seealso cref="IActionCreator" />
    public partial class ActionCreator : IActionCreator
    {
        /// <summary>
        /// Performs the device health check.
        /// </summary>
        /// <param name="checkForOsUpdates">if set to <c>true</c> [check for operating system updates].</param>
        public Func<Redux.Dispatcher, Func<AppState>, Task> PerformHealthCheck(
            bool checkForOsUpdates,
            CommunicationScheme communicationScheme,
            string httpOrigin,
            string browserFilename,
            string browserProcessOwner,
            string browserProcessUserSid,
            string desktopSessionKey,
            string browserProcessLookupTiming,
            string browserProcessInfoLookupTiming,
            string browserProcessUserSidLookupTiming,
            Uri customAgentsUrl,
            string customAgentsSha256,
            string akey,
            string ukey)
        {
            return async (reduxDispatch, getState) =>
            {
                logger.Debug("Kicking off the Device Health Check");
                DispatchToUIThread(() => { reduxDispatch(new PerformHealthCheckAction()); });

                logger.Debug("Performing the Device Health Check");
                IHealthCheckData data = await _deviceHealthReporter.PerformHealthCheck(
                    "",
                    checkForOsUpdates,
                    communicationScheme, httpOrigin,
                    browserFilename,
                    browserProcessOwner,
                    browserProcessUserSid,
                    desktopSessionKey,
                    browserProcessLookupTiming,
                    browserProcessInfoLookupTiming,
                    browserProcessUserSidLookupTiming,
                    customAgentsUrl,
                    customAgentsSha256,
                    akey,
                    ukey
                );

                logger.Debug("Finished the Device Health Check");
                DispatchToUIThread(() => { reduxDispatch(new HealthCheckAction(data)); });
            };
        }

        public Func<Redux.Dispatcher, Func<AppState>, Task> PerformHealthReport(HealthReportCommand healthReportCommand)
        {
            return async (reduxDispatch, getState) =>
            {

                System.Timers.Timer timer = new System.Timers.Timer();
                // Elapsed event to stop the process
                timer.Elapsed += (eventSender, eventArgs) => TimeOut(reduxDispatch, healthReportCommand);
                // Set the interval to 30 seconds
                timer.Interval = 30000;
                timer.AutoReset = false;

                HealthCheckData healthCheckData = (HealthCheckData)healthReportCommand.GetData("healthCheckData");;

                if (!healthCheckData.HealthApprovalState.Equals(HealthApprovalState.Requesting))
                {
                    Uri reportApi = UriUtils.CombineUri(
                        healthReportCommand.EnrollmentApiUri,
                        $"{BaseEnrollmentController.ApiEntryPath}/external/report?akey={healthReportCommand.ActivationCode}"
                    );
                    
                    DeviceHealthReportResult reportResult = await _deviceHealthReporter.PerformDeviceHealthReport(
                        reportApi,
                        healthCheckData,
                        healthReportCommand.CommunicationScheme
                    );

                    if (reportResult?.Success ?? false)
                    {
                        timer.Stop();
                        DispatchToUIThread(() =>
                            {
                                reduxDispatch(
                                    new EnrollmentReportManualInstallResultAction(
                                        reportResult,
                                        reportApi,
                                        healthReportCommand,
                                        HealthCheckData.HealthApprovalState.Approved
                                    )
                                );
                            }
                        );
                    }
                    else if (reportResult?.IsInvalidValnovanApp ?? false)
                    {
                        timer.Stop();
                    }
                }
                else
                {
                    timer.Enabled = true;
                }
            };
        }

        public async Task HandleBiometricShortCodeRequest(Redux.Dispatcher reduxDispatch)
        {
            try
            {
                await _uriHandler.HandleCommand(new EnrollAuthenticatorBiometricsCommand());
            }
            catch (Exception ex)
            {
                DispatchToStore(reduxDispatch, new ClearEnrollmentStateAction());
                await HandleError(reduxDispatch, ex, UriHandlerConstants.ReEnrollWithBiometricsTokenText);
            }
        }
    }
}
