/*
 * Builds the app's Redux async action creators: each public method returns an
 * AsyncActionCreator<AppState> that the store later runs with its dispatcher and a state getter,
 * and the creator then calls the injected services and dispatches actions. Most creators forward
 * straight to helper methods, while enrollment responses, MFA answers and errors are handled here.
 * Every store dispatch goes through DispatchToStore, which runs it inside the injected
 * DispatcherInvoke delegate. Errors end in HandleError, which logs and reports, dispatches a
 * HandleErrorAction and then passes a HandleErrorCommand to the URI handler.
 */
using ElveMex;
using LanteLor.Delegates;
using LanteLor.State.Actions;
using LanteLor.Utilities.Services;
using ObmeLia.Command;
using ObmeLia.Communication;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Enums;
using ObmeLia.Exceptions;
using ObmeLia.Extensions;
using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.SessionBridge.Messages;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Bluetooth;
using ObmeLia.Web;
using Polly;
using Redux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LanteLor.State
{
    public partial class ActionCreator : IActionCreator
    {
        /// <summary>
        /// One logger is shared by every instance; HandleError uses it to log and report each
        /// failure.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger<ActionCreator>();
        private readonly IDeviceHealthReporter _deviceHealthReporter;
        private readonly IBluetoothDataExchangeService _bluetoothDataExchangeService;
        private readonly IDesktopAuthenticatorService _desktopAuthenticatorService;
        private readonly IUriHandler _uriHandler;
        private readonly IConfigurationService _configurationService;
        private readonly IProcessService _processService;
        private readonly IBaseHTTPClient _httpClient;
        private readonly IEndpointHealthAvailabilityService _endpointHealthAvailabilityService;
        private readonly IRegistryService _registryService;

        /// <summary>
        /// Every store dispatch and UI callback in this class runs through this delegate, and
        /// whatever it returns is handed back as the dispatched action.
        /// </summary>
        private readonly DispatcherInvoke<IAction> _dispatcherInvoke;

        /// <summary>
        /// Only stores its arguments and checks none for null, so a null service fails only when a
        /// creator that uses it runs.
        /// </summary>
        public ActionCreator(
            IDeviceHealthReporter reporterService,
            IBluetoothDataExchangeService bluetoothDataExchangeService,
            IDesktopAuthenticatorService desktopAuthenticatorService,
            IConfigurationService configurationService,
            IProcessService processService,
            IUriHandler uriHandler,
            IBaseHTTPClient httpClient,
            IEndpointHealthAvailabilityService endpointHealthAvailabilityService,
            IRegistryService registryService,
            DispatcherInvoke<IAction> dispatcherInvoke)
            {
                _dispatcherInvoke = dispatcherInvoke;

                _deviceHealthReporter = reporterService;
                _bluetoothDataExchangeService = bluetoothDataExchangeService;
                _desktopAuthenticatorService = desktopAuthenticatorService;
                _configurationService = configurationService;
                _uriHandler = uriHandler;
                _processService = processService;
                _httpClient = httpClient;
                _endpointHealthAvailabilityService = endpointHealthAvailabilityService;
                _registryService = registryService;
            }

        /// <summary>
        /// The lambda defers the work, so nothing is reported until the store invokes the creator
        /// with its dispatch and getState.
        /// </summary>
        public AsyncActionCreator<AppState> ReportHealthData(
            HealthReportCommand healthReportCommand,
            IRpcClientService rpcClientService,
            ISerializeService serializeService) =>
            (reduxDispatch, getState) => ReportHealthCommand(healthReportCommand, reduxDispatch, getState);

        public AsyncActionCreator<AppState> ReportHealthDataReceivedFromBridgeHost(
            HealthReportRequest healthReportRequest) =>
            (reduxDispatch, getState) => ReportBridgeHealth(healthReportRequest, reduxDispatch, getState);

        /// <summary>
        /// This returns whatever CloseApplication builds, so the retry interval and application
        /// state are fixed when the creator is made, not when it runs.
        /// </summary>
        public AsyncActionCreator<AppState> CloseApp(
            string callingProcessFileName,
            int closeAppRetryInterval,
            ApplicationState applicationState) => CloseApplication(closeAppRetryInterval, applicationState);

        public AsyncActionCreator<AppState> Register(
            RegisterCommand registerCommand,
            IRpcClientService rpcClientService,
            ISerializeService serializeService) => ReportHealth(registerCommand);

        /// <summary>
        /// The action is dispatched synchronously when the creator runs, and the returned task is
        /// already completed and carries the value DispatchToStore returned.
        /// </summary>
        public AsyncActionCreator<AppState> AsyncAction(IAction action) =>
            new AsyncActionCreator<AppState>((reduxDispatch, getState) => Task.FromResult(DispatchToStore(reduxDispatch, action)));

        /// <summary>
        /// The store call is wrapped in a closure so that the injected delegate decides where and
        /// how it runs.
        /// </summary>
        private IAction DispatchToStore(Dispatcher dispatcher, IAction action) => _dispatcherInvoke(() => dispatcher(action));

        /// <summary>
        /// Returns null because the delegate must yield an IAction and a plain callback has none.
        /// </summary>
        private void DispatchToUIThread(Action callback) => _dispatcherInvoke(() =>
        {
            callback();

            return null;
        });


        /// <summary>
        /// The service id and encrypted payload are passed on unchanged.
        /// </summary>
        public AsyncActionCreator<AppState> StartBluetoothAdvertisement(
            string serviceId,
            string encryptedPayload) =>
            (reduxDispatch, getState) => ConfirmEnrollAuthenticator_withPreSyncBackUpRestore(reduxDispatch, getState, serviceId, encryptedPayload);

        public AsyncActionCreator<AppState> EnrollAuthenticator(
            EnrollmentData enrollmentData) => ConfirmEnrollAuthenticator_withOfflineQRbasedMFAActivationcode(enrollmentData);

        /// <summary>
        /// This and the next creator return the same handler, so confirming enrollment and
        /// verifying identity for Windows Hello behave alike.
        /// </summary>
        public AsyncActionCreator<AppState> ConfirmEnrollAuthenticator() => StartWindowsHelloEnrollment;

        public AsyncActionCreator<AppState> VerifyIdentityForWindowsHelloEnrollment() => StartWindowsHelloEnrollment;

        public AsyncActionCreator<AppState> ConfirmEnrollWindowsHelloAuthenticator() => ConfirmEnrollAuthenticator;

        /// <summary>
        /// A failed enrollment clears the enrollment state and is reported as an error. A silent
        /// enrollment completes at once; otherwise the app is told whether to continue to the
        /// account linked page.
        /// </summary>
        public AsyncActionCreator<AppState> EnrollAuthenticatorResponse(
            AuthenticatorEnrollmentResponseData enrollmentResponseData) =>
            async (reduxDispatch, getState) =>
            {
                // The same log message is used on the failure branch and in the catch block.
                string logMessage = LanteLor.Apps.Client.b("", 15, "GHETL97DB4TSAZ5MRUYZAHMOBYYQHQ3IIEC8KSUSZZCJEGKLRN1");
                try
                {
                    if (!enrollmentResponseData.Success)
                    {
                        // Enrollment state is emptied before the error is handled, so HandleError
                        // runs against a cleared enrollment.
                        DispatchToStore(reduxDispatch, new ClearEnrollmentStateAction());
                        string message = LanteLor.Apps.Client.b("", 15, "GHETL97DB4TSAZ5MRUYZAHMOBYYQHQ3IIEC8KSUSZZCJEGKLRN1");
                        await HandleError(reduxDispatch, new Exception(message), logMessage);
                        return;
                    }

                    // The response is stored first, and the enrollment data is then read back from
                    // the state as it stands after that dispatch.
                    DispatchToStore(reduxDispatch, new EnrollAuthenticatorResponseAction(enrollmentResponseData));
                    // The 'as' cast yields null when the stored data is missing or of another
                    // type; the throw below then sends that case to the catch, which clears state
                    // and reports it.
                    AuthenticatorEnrollmentData enrollmentData = getState().EnrollAuthenticatorState.EnrollmentData as AuthenticatorEnrollmentData;
                    if (enrollmentData == null)
                    {
                        throw new Exception(LanteLor.Apps.Client.b("", 15, "GHETL97DB4TSAZ5MRUYZAHMOBYYQHQ3IIEC8KSUSZZCJEGKLRN1"));
                    }

                    // There are three outcomes: a silent enrollment completes here; when
                    // biometrics are required the handler gets false and the state is cleared;
                    // otherwise it gets true and the state is kept for a later step.
                    if (enrollmentData.IsSilentEnroll)
                    {
                        // The completion creator is invoked directly with the same dispatch and
                        // getState instead of being dispatched through the store.
                        await CompleteEnrollAuthenticator().Invoke(reduxDispatch, getState);
                    }
                    else if (enrollmentData.BiometricsRequired)
                    {
                        await _uriHandler.HandleCommand(new CompleteEnrollAuthenticatorCommand(false));
                        DispatchToStore(reduxDispatch, new ClearEnrollmentStateAction());
                    }
                    else
                    {
                        await _uriHandler.HandleCommand(new CompleteEnrollAuthenticatorCommand(true));
                    }
                }
                catch (Exception error)
                {
                    // This also catches failures from the URI handler and from the completion
                    // step, so any of them leaves the enrollment state cleared.
                    DispatchToStore(reduxDispatch, new ClearEnrollmentStateAction());
                    await HandleError(reduxDispatch, error, logMessage);
                }
            };

        public AsyncActionCreator<AppState> CancelEnrollAuthenticator() => CancelAuthenticatorEnrollment;

        public AsyncActionCreator<AppState> CompleteEnrollAuthenticator() => CompleteAuthenticatorEnrollment;

        // Handling MFA requests

        /// <summary>
        /// Sends the answer, clears the MFA state whatever happens, and on success hands the
        /// result on as an MfaCompletedCommand.
        /// </summary>
        public AsyncActionCreator<AppState> RespondToMfa(
            MfaResponse mfaResponse) =>
            async (reduxDispatch, getState) =>
            {
                // The MFA data is taken from state before anything is sent, so the request uses
                // what the state held when the creator ran.
                AuthenticatorMfaData mfaData = getState().PerformMfaState.MfaData;
                MfaResponse response;
                try
                {
                    // The inner catch reports a failed send and returns, yet the outer finally
                    // still runs, so MFA state is cleared after success and after failure, and on
                    // failure only once HandleError has finished.
                    try
                    {
                        response = await _desktopAuthenticatorService.SendMfaResponse(mfaData, mfaResponse);
                    }
                    catch (Exception ex)
                    {
                        await HandleError(reduxDispatch, ex, LanteLor.Apps.Client.b("", 15, "B70B243179Q4X86MUMLC39ZB0C92H3VD3B0RA78JVSKSXSA477NEDQ5QP5PW1"));
                        return;
                    }
                }
                finally
                {
                    // This runs even when HandleError throws, in which case the exception still
                    // propagates after the clear.
                    DispatchToStore(reduxDispatch, new ClearMfaStateAction());
                }
                // Reached only after a successful send, because the catch returns, so the response
                // is always assigned here.
                await _uriHandler.HandleCommand(new MfaCompletedCommand
                {
                    Response = response
                });
            };

        public AsyncActionCreator<AppState> InitializeMfaState(
            PerformMfaCommand performMfaCommand) =>
            (reduxDispatch, getState) => InitializeMfaState(reduxDispatch, getState, performMfaCommand);

        public AsyncActionCreator<AppState> ProcessAuthenticatorTimeout() => HandleAuthenticatorTimeout;

        /// <summary>
        /// Opens the url in the current user's default browser.
        /// </summary>
        /// <param name="urlToOpen">The url to open.</param>
        /// <returns>Define an AsyncActionCreator to open the url.</returns>
        public AsyncActionCreator<AppState> OpenSystemBrowser(Uri urlToOpen) =>
            (reduxDispatch, getState) => HandleHyperlinkClick(reduxDispatch, getState, urlToOpen);

        public AsyncActionCreator<AppState> SetErrorReportingUserPreference(
            bool isEnabled) =>
            (reduxDispatch, getState) => UpdateIsErrorReportingEnabled(reduxDispatch, getState, isEnabled);

        /// <summary>
        /// Exposes the private error path as a creator, so callers can dispatch an error like any
        /// other async action.
        /// </summary>
        public AsyncActionCreator<AppState> HandleError(
            Exception ex,
            string logMessage) =>
                new AsyncActionCreator<AppState>(
                    (reduxDispatch, getState) => HandleError(reduxDispatch, ex, logMessage));

        /// <summary>
        /// The order is log and report, then a synchronous store dispatch, and last the URI
        /// handler's task, which is returned so awaiting callers wait until the HandleErrorCommand
        /// has been handled.
        /// </summary>
        private Task HandleError(Dispatcher dispatcher, Exception ex, string logMessage)
        {
            logger.ErrorAndReport(logMessage, ex);

            DispatchToStore(dispatcher, new HandleErrorAction(ex));

            return _uriHandler.HandleCommand(new HandleErrorCommand { Exception = ex });
        }
    }
}
