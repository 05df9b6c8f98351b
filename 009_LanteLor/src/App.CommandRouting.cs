/*
 * Routes each incoming command to a state change, a page or a notification. A command is first
 * offered to the desktop authenticator queue; if the queue takes it, nothing else happens now.
 * Otherwise the command processor may turn it into an action that is dispatched to the store, and
 * then a series of separate type checks picks the pages to show. ProcessNextAuthenticatorCommand
 * takes queued commands one at a time and passes each back through ProcessCommand, or navigates
 * back and minimizes once the queue is empty.
 */
namespace LanteLor
{
    using System;
    using System.Windows;
    using ObmeLia.Communication;
    using LanteLor.State;
    using Redux;
    using LanteLor.State.Actions;
    using ObmeLia.Command;
    using LanteLor.Pages.DesktopAuthenticator;
    using LanteLor.Pages;
    using ObmeLia.Configuration;
    using LanteLor.Pages.DesktopAuthenticator.Enums;
    using System.Threading.Tasks;
    using LanteLor.Resources;
    using ObmeLia.Toast;

    public partial class App : Application, Microsoft.Shell.ISingleInstanceApp, IUriHandler
    {
        /// <summary>
        /// The type checks are separate ifs, not else-ifs, so a command matching several types runs
        /// each branch in order, and every check from CalriLiaAlertCommand onward runs even when
        /// the processor returned no action.
        /// </summary>
        private async Task ProcessCommand(ObmeLia.Command.ICommand command)
        {
            // A true result means the queue has kept the command, so it is neither processed nor
            // dispatched here.
            if (this.DesktopAuthenticatorCommandQueue.EnqueueAuthenticatorCommand(command))
            {
                return;
            }

            // A null action skips the dispatch, the status page and the enrollment handler, but
            // not the checks that follow.
            var action = await this.CommandProcessor.ProcessCommand(command);
            if (action != null)
            {
                // The dispatch is awaited, so the pages below are created only after it finishes.
                await Store.Dispatch(action);

                if (command is StatusCommand)
                {
                    ShowPageAndBringToFront(new ActionRequired(Store, ActionCreator, windowStateUpdater), true);
                }

                // A silent enroll still dispatches its action but never reaches the enrollment
                // handler.
                if (command is EnrollAuthenticatorCommand enrollAuthenticatorCommand && !enrollAuthenticatorCommand.IsSilentEnroll)
                {
                    await HandleEnrollAuthenticatorCommand(enrollAuthenticatorCommand);
                }
            }

            if (command is CalriLiaAlertCommand calriLiaAlertCommand)
            {
                windowStateUpdater.ShowWindow();
                // The alert page receives the route and message carried by the command.
                windowStateUpdater.SetNavigation(new CalriLiaAlert(Store, ActionCreator, RegistryService, windowStateUpdater, ProcessService, calriLiaAlertCommand.CalriLiaRoute, calriLiaAlertCommand.CalriLiaMessage));
                windowStateUpdater.BringWindowToFrontDeprecated();
            }

            if (command is NotifyUpdateCommand)
            {
                // A new ToastService is built for each update notice, with a responder that also
                // gets ProcessService.
                new ToastService(new ToastNotificationWrapper(), ProcessService).ToastGenericRequest(
                    Constants.AutoUpdater.UpdateNotification.GroupId, Constants.AutoUpdater.UpdateNotification.TagId,
                    LocalizationResources.Notification_Update_Title, LocalizationResources.Notification_Update_Caption,
                    new UpdateNotificationToastResponder(ProcessService));
            }

            if (command is CompleteEnrollAuthenticatorCommand completeEnrollAuthenticatorCommand)
            {
                // When true, the AccountLinked page is shown; when false, the next queued
                // authenticator command runs instead.
                if (completeEnrollAuthenticatorCommand.ContinueToAccountLinked)
                {
                    var authenticatorPage = new AccountLinked(this.Store, this.windowStateUpdater, this.ActionCreator);
                    this.ShowPageAndBringToFront(authenticatorPage, false);
                }
                else
                {
                    this.ProcessNextAuthenticatorCommand();
                }
            }

            if (command is CancelEnrollAuthenticatorCommand)
            {
                ProcessNextAuthenticatorCommand();
            }

            if (command is PerformMfaCommand performMfaCommand)
            {
                await HandlePerformMfaCommand(performMfaCommand);
            }

            if (command is MfaCompletedCommand mfaCompletedCommand)
            {
                await HandleMfaCompletedCommand(mfaCompletedCommand);
            }

            if (command is HandleErrorCommand handleErrorCommand)
            {
                // This dispatch is not awaited, so the error page is built without waiting for it.
                Store.Dispatch(new HandleErrorAction(handleErrorCommand.Exception));
                // The error page gets ProcessNextAuthenticatorCommand as a callback, which lets
                // the queue move on from that page.
                var authenticatorErrorPage = new AuthenticatorError(Store, windowStateUpdater, ActionCreator, GetDefaultPage, ProcessNextAuthenticatorCommand);
                ShowPageAndBringToFront(authenticatorErrorPage, false);
            }

            if (command is ProcessAuthenticatorTimeoutCommand)
            {
                ProcessNextAuthenticatorCommand();
            }

            if (command is ConfirmWindowsHelloCommand)
            {
                var confirmAuthenticatorPage = new ConfirmWindowsHello(Store, windowStateUpdater, ActionCreator, ConfirmWindowsHelloMode.Enrollment, DesktopAuthenticatorService);
                // This branch only sets navigation and does not bring the window to the front,
                // unlike the biometrics branch below.
                windowStateUpdater.SetNavigation(confirmAuthenticatorPage);
            }

            if (command is EnrollAuthenticatorBiometricsCommand)
            {
                var confirmAuthenticatorPage = new ConfirmWindowsHello(Store, windowStateUpdater, ActionCreator, ConfirmWindowsHelloMode.Enrollment, DesktopAuthenticatorService);
                ShowPageAndBringToFront(confirmAuthenticatorPage, false);
            }

            if (command is EnableWindowsHelloRemediationCommand enableWindowsHelloRemediationCommand)
            {
                // A Disk source gives DiskRemediation; any other source gives Remediation.
                var mode = enableWindowsHelloRemediationCommand.RemediationSource == Constants.DesktopAuthenticator.RemediationSource.Disk
                    ? ConfirmWindowsHelloMode.DiskRemediation
                    : ConfirmWindowsHelloMode.Remediation;
                var confirmAuthenticatorPage = new ConfirmWindowsHello(Store, windowStateUpdater, ActionCreator, mode, DesktopAuthenticatorService);
                ShowPageAndBringToFront(confirmAuthenticatorPage, false);
            }
        }

        /// <summary>
        /// Being async void, callers such as the cancel and timeout branches go on without waiting
        /// for the next command to finish.
        /// </summary>
        private async void ProcessNextAuthenticatorCommand()
        {
            var command = this.DesktopAuthenticatorCommandQueue.DequeueAuthenticatorCommand();
            if (command != null)
            {
                await this.ProcessCommand(command);
            }
            else
            {
                // With the queue empty, the window returns to the previous page and is minimized,
                // with GetDefaultPage passed along.
                this.windowStateUpdater.NavigateToPreviousPageAndMinimize(GetDefaultPage);
            }
        }
    }
}
