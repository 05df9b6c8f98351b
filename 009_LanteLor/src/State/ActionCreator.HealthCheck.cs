/*
 * Builds an asynchronous Redux thunk that runs the device health check and reports it to the
 * store. The returned delegate dispatches PerformHealthCheckAction, awaits _deviceHealthReporter
 * with the caller's browser, session and custom-agent details, then dispatches HealthCheckAction
 * with the resulting data, so reducers always see the start action before the result.
 */
using LanteLor.State.Actions;
using ObmeLia;
using ObmeLia.Command;
using ObmeLia.Communication;
using ObmeLia.Health;
using ObmeLia.Logging;
using Redux;
using System;
using System.Threading.Tasks;
using System.Timers;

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
        public AsyncActionCreator<AppState> PerformHealthCheck(
            bool checkForOsUpdates = false,
            CommunicationScheme communicationScheme = null,
            string httpOrigin = null,
            string browserFilename = null,
            string browserProcessOwner = null,
            string browserProcessUserSid = null,
            string desktopSessionKey = null,
            string browserProcessLookupTiming = null,
            string browserProcessInfoLookupTiming = null,
            string browserProcessUserSidLookupTiming = null,
            Uri customAgentsUrl = null,
            string customAgentsSha256 = null,
            string akey = null,
            string ukey = null)
        {
            // Nothing runs until the store invokes this delegate; getState is never read, so the
            // check depends only on the captured arguments.
            return async (reduxDispatch, getState) =>
            {
                logger.Debug("Kicking off the Device Health Check");
                // Dispatched before the await so state shows a running check while the reporter
                // works.
                DispatchToUIThread(() => { reduxDispatch(new PerformHealthCheckAction()); });

                logger.Debug("Performing the Device Health Check");
                // If this call throws, the exception leaves the thunk and no HealthCheckAction
                // follows the start action.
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
                    customAgentsSha256
                );

                logger.Debug("Finished the Device Health Check");
                // The captured result is dispatched through DispatchToUIThread, like the start
                // action.
                DispatchToUIThread(() => { reduxDispatch(new HealthCheckAction(data)); });
            };
        }
    }
}
