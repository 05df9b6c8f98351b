/*
 * Helper steps that the action creator's thunks call with the Redux dispatcher and a getState
 * delegate. They cache the SSO user email for desktop sessions, parse an update version string,
 * check an endpoint health URL and dispatch its host, and settle authenticator MFA and enrollment
 * flows. Each helper either dispatches store actions or calls the authenticator service or the URI
 * command handler.
 */
using LanteLor.State.Actions;
using ObmeLia.Communication;
using ObmeLia.Command;
using ObmeLia.DesktopAuthenticator.Models;
using Redux;
using System;
using System.Threading.Tasks;
using ObmeLia.Utilities.Services;
using ObmeLia.DesktopSessions;
using ObmeLia.Logging;
using Polly;
using System.Net.Http;
using ObmeLia.Web;

namespace LanteLor.State
{
    public partial class ActionCreator : IActionCreator
    {
        /// <summary>
        /// Stores the email with its key through the configuration service, but only when desktop
        /// sessions are enabled and both strings are non-empty; otherwise it does nothing.
        /// </summary>
        private void SetSsoUserEmail(string akey, string ssoUserEmail)
        {

            if (_configurationService.IsDesktopSessionsDisabled() == true)
                return;

            if (string.IsNullOrEmpty(akey) || string.IsNullOrEmpty(ssoUserEmail))
                return;

            logger.Debug("Setting sso user email in cache for desktop sessions.");

            // Any failure is only logged at debug level and never rethrown, so the caller's flow
            // continues without the cached email.
            try
            {
                SsoEmailData ssoUserEmailData = new SsoEmailData(akey, ssoUserEmail);
                _configurationService.SetSsoUserEmail(ssoUserEmailData);
            }
            catch (Exception e)
            {
                logger.Debug("Failed to set sso user email in cache for desktop sessions.", e);
            }
        }

        /// <summary>
        /// This function updates available update version.
        /// Valid update version (not null) => Update notification shown
        /// Invalid update version (null) => No update notification
        /// </summary>
        /// <param name="availableUpdateVersion"></param>
        private void UpdateAvailableUpdateVersionState(Dispatcher dispatcher, string availableUpdateVersion)
        {
            // Stays null when the input is null or cannot be parsed, so both cases dispatch null
            // and clear the notification. For example, "1.2.3" dispatches version 1.2.3, while
            // "abc" throws, is logged and dispatches null.
            Version newVersion = null;

            if (availableUpdateVersion != null)
            {
                try
                {
                    newVersion = new Version(availableUpdateVersion);
                }
                catch (Exception e)
                {
                    logger.Error("Can't convert availableUpdateVersion: " + availableUpdateVersion, e);
                }
            }

            this.DispatchToStore(dispatcher,
                   new AvailableUpdateVersionChangeAction(newVersion));
        }

        /// <summary>
        /// Updates the last endpoint health service host to state after verifying with http client.
        /// </summary>
        /// <param name="dispatcher"></param>
        /// <param name="endpointHealthUrl"></param>
        private void UpdateLastEndpointHealthServHostState(Dispatcher dispatcher, Uri endpointHealthUrl)
        {
            // Only the host part is dispatched, so a URL whose host is h stores h. An invalid URI
            // changes no state and is only logged as a warning.
            if (_httpClient.CheckUriValidity(endpointHealthUrl))
            {
                this.DispatchToStore(dispatcher,
                    new EndpointHealthServHostChangeAction(endpointHealthUrl.Host));
            }
            else
            {
                logger.Warn($"Endpoint health service host with scheme not available to internet. {endpointHealthUrl}");
            }
        }

        private Task HandleAuthenticatorTimeout(Dispatcher reduxDispatch, Func<AppState> getState)
        {
            AppState appState = getState();
            PerformMfaState performMfaState = appState.PerformMfaState;
            AuthenticatorMfaData mfaData = performMfaState != null ? performMfaState.MfaData : null;

            // A pending MFA prompt with no enrollment in progress is denied through the
            // RespondToMfa thunk, which runs with the same dispatcher and getState.
            if (mfaData != null && appState.EnrollAuthenticatorState.EnrollmentData == null)
            {
                return this.RespondToMfa(MfaResponse.Deny).Invoke(reduxDispatch, getState);
            }

            // An enrollment in progress takes this branch even if MFA data exists. With neither
            // present, the timeout is a no-op.
            if (appState.EnrollAuthenticatorState.EnrollmentData != null)
            {
                return this._uriHandler.HandleCommand(new ProcessAuthenticatorTimeoutCommand());
            }

            return Task.CompletedTask;
        }

        private async Task CancelAuthenticatorEnrollment(Dispatcher reduxDispatch, Func<AppState> getState)
        {
            // The enrollment data is read from state before the state is cleared in the finally
            // block below.
            EnrollmentData enrollmentData = getState().EnrollAuthenticatorState.EnrollmentData;

            try
            {
                await _desktopAuthenticatorService.CancelEnrollment(enrollmentData);
            }
            catch (Exception e)
            {
                await this.HandleError(reduxDispatch, e, "User cancelled the enrollment process.");
                return;
            }
            finally
            {
                // Runs on success and on failure, so the enrollment state is always cleared. On
                // failure the method returns early and never sends the cancel command.
                this.DispatchToStore(reduxDispatch, new ClearEnrollmentStateAction());
            }

            await _uriHandler.HandleCommand(new CancelEnrollAuthenticatorCommand());
        }

        private async Task CompleteAuthenticatorEnrollment(Dispatcher reduxDispatch, Func<AppState> getState)
        {
            AuthenticatorEnrollmentResponseData enrollmentResponseData = getState().EnrollAuthenticatorState.EnrollmentResponseData;

            try
            {
                await _desktopAuthenticatorService.CompleteEnrollment(enrollmentResponseData);
            }
            catch (Exception e)
            {
                // Enrollment state is cleared only when completion throws; a successful completion
                // leaves it in place.
                this.DispatchToStore(reduxDispatch, new ClearEnrollmentStateAction());
                await this.HandleError(reduxDispatch, e, "Authenticator enrollment failed to complete.");
            }
        }
    }
}
