/*
 * Drives enrollment of a desktop authenticator from the enrollment data in the app state.
 * StartWindowsHelloEnrollment either confirms enrollment directly or, when biometrics are
 * required, passes Windows Hello commands to the URI handler. ConfirmEnrollAuthenticator performs
 * the biometric confirmation. Caught failures in either method clear the enrollment state before
 * the error is reported.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Windows.Security.Credentials;
using ObmeLia.Command;
using ObmeLia.DesktopAuthenticator.Models;
using static ObmeLia.Configuration.Constants.DesktopAuthenticator;

namespace LanteLor.State
{
    public partial class ActionCreator : IActionCreator
    {
        public async Task StartWindowsHelloEnrollment(Redux.Dispatcher reduxDispatch, Func<AppState> getState)
        {
            var enrollmentData = getState().EnrollAuthenticatorState.EnrollmentData;
            try
            {
                // Biometric enrollments are not confirmed here; they are passed to the URI handler
                // as commands instead.
                if (enrollmentData.BiometricsRequired)
                {
                    var isWindowsHelloAvailable = await _desktopAuthenticatorService.IsWindowsHelloAvailable();

                    if (!isWindowsHelloAvailable)
                    {
                        // Without Windows Hello, the user is routed to remediation and the flow
                        // stops without reporting an error.
                        await _uriHandler.HandleCommand(new EnableWindowsHelloRemediationCommand(RemediationSource.App, null));
                        return;
                    }

                    await _uriHandler.HandleCommand(new ConfirmWindowsHelloCommand());
                }
                else
                {
                    // Direct confirmation needs the concrete AuthenticatorEnrollmentData type; any
                    // other type throws, and the catch below reports it as the generic error.
                    if (!(enrollmentData is AuthenticatorEnrollmentData enrollData))
                    {
                        throw new Exception(Resources.Strings.GenericEnrollmentError);
                    }

                    var result = await _desktopAuthenticatorService.ConfirmEnrollment(enrollData);
                }
            }
            catch (Exception ex)
            {
                // State is cleared before the error is reported, so a failed attempt leaves no
                // stale enrollment data.
                DispatchToStore(reduxDispatch, new Actions.ClearEnrollmentStateAction());
                await HandleError(reduxDispatch, ex, Resources.Strings.GenericEnrollmentError);
            }
        }

        public async Task ConfirmEnrollAuthenticator(Redux.Dispatcher reduxDispatch, Func<AppState> getState)
        {
            var enrollmentData = getState().EnrollAuthenticatorState.EnrollmentData;
            // These checks sit outside the try, so their exceptions reach the caller without
            // clearing state or going through HandleError.
            if (!enrollmentData.BiometricsRequired)
            {
                throw new Exception(Resources.Strings.GenericEnrollmentError);
            }

            if (!(enrollmentData is AuthenticatorEnrollmentData enrollData))
            {
                throw new Exception(Resources.Strings.GenericEnrollmentError);
            }

            try
            {
                // A null status from the service counts as success, so nothing further happens.
                var bioConfirmedStatus = await _desktopAuthenticatorService.ConfirmEnrollment(enrollData) ?? KeyCredentialStatus.Success;
                if (bioConfirmedStatus == KeyCredentialStatus.UserCanceled)
                {
                    // A user cancel is not treated as an error; it runs the cancel action with the
                    // same dispatcher and state accessor.
                    await CancelEnrollAuthenticator()(reduxDispatch, getState);
                }
                else if (bioConfirmedStatus != KeyCredentialStatus.Success)
                {
                    // Any other status is formatted into the message, so the reported error names
                    // it.
                    var msg = string.Format(Resources.Strings.EnrollCancelFromToast, bioConfirmedStatus);
                    DispatchToStore(reduxDispatch, new Actions.ClearEnrollmentStateAction());
                    await HandleError(reduxDispatch, new Exception(msg), Resources.Strings.GenericEnrollmentError);
                }
            }
            catch (Exception ex)
            {
                DispatchToStore(reduxDispatch, new Actions.ClearEnrollmentStateAction());
                await HandleError(reduxDispatch, ex, Resources.Strings.GenericEnrollmentError);
            }
        }
    }
}
