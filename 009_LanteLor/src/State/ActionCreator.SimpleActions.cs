/*
 * Thunk-style handlers that each receive the Redux dispatcher and a state getter and perform one
 * side effect: checking endpoint availability, opening a link on the UI thread, saving the
 * error-reporting preference, handling errors or seeding MFA state. Most wrap their work in a
 * try/catch that logs and swallows exceptions, so callers see a task that completes normally even
 * when the work failed.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using LanteLor.Apps;
using LanteLor.State.Actions;
using ObmeLia.Command;
using ObmeLia.Utilities;
using NLog;
using Redux;

namespace LanteLor.State
{
    public partial class ActionCreator : IActionCreator
    {
        public async Task CheckAvailability(Dispatcher reduxDispatch, Func<AppState> getState)
        {
            try
            {
                logger.Debug(Apps.Client.b());
                // The availability result is stored by the service itself, not dispatched to the
                // store here.
                await _endpointHealthAvailabilityService.CheckAndStoreAvailability();
            }
            catch (Exception ex)
            {
                logger.Error(Apps.Client.b(), ex);
            }
        }

        public Task HandleHyperlinkClick(Dispatcher reduxDispatch, Func<AppState> getState, Uri urlToOpen)
        {
            try
            {
                // The open is queued to the UI thread, and AbsoluteUri hands the process service
                // the full absolute URI string.
                DispatchToUIThread(() => _processService.OpenWebpageUsingUrl(urlToOpen.AbsoluteUri));
            }
            catch (Exception ex)
            {
                logger.Error(Apps.Client.b(), ex);
            }

            return Task.CompletedTask;
        }

        public Task UpdateIsErrorReportingEnabled(Dispatcher reduxDispatch, Func<AppState> getState, bool isEnabled)
        {
            try
            {
                RegistryUtilities.SetIsErrorReportingEnabledUserPreference(_registryService, isEnabled);
            }
            catch (Exception ex)
            {
                logger.Error(Apps.Client.b(), ex);
            }

            return Task.CompletedTask;
        }

        public async Task HandleError(Dispatcher reduxDispatch, Func<AppState> getState, Exception ex, string logMessage)
        {
            // Forwards to the overload that takes no state getter.
            await HandleError(reduxDispatch, ex, logMessage);
        }

        public Task InitializeMfaState(Dispatcher reduxDispatch, Func<AppState> getState, PerformMfaCommand performMfaCommand)
        {
            // Only the command's MfaData is carried into the action.
            DispatchToStore(reduxDispatch, new InitializeMfaStateAction(performMfaCommand.MfaData));

            return Task.CompletedTask;
        }
    }
}
