/*
 * Factory for the app's asynchronous Redux actions over AppState. Each method returns an
 * AsyncActionCreator rather than a result, and that delegate does its work once it is invoked with
 * a dispatcher and a state getter. The actions cover health checks and health reporting,
 * registration, closing the app, Bluetooth advertisement, authenticator enrollment, MFA, error
 * handling, opening the system browser and the error-reporting preference.
 */
using System;
using ObmeLia.Command;
using ObmeLia.Communication;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.SessionBridge.Messages;
using ObmeLia.Utilities.Services;
using Redux;

namespace LanteLor.State
{
    public interface IActionCreator
    {
        /// <summary>
        /// Every parameter is optional and defaults to false or null, so a caller passes only the
        /// browser, origin, session, agent or key details it actually has.
        /// </summary>
        AsyncActionCreator<AppState> PerformHealthCheck(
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
            string ukey = null);

        /// <summary>
        /// The RPC client and serializer are passed in for this call, the same way Register
        /// receives them.
        /// </summary>
        AsyncActionCreator<AppState> ReportHealthData(HealthReportCommand healthReportCommand, IRpcClientService rpcClientService, ISerializeService serializeService);

        AsyncActionCreator<AppState> ReportHealthDataReceivedFromBridgeHost(HealthReportRequest healthReportRequest);

        AsyncActionCreator<AppState> CloseApp(string callingProcessFileName, int closeAppRetryInterval, ObmeLia.Enums.ApplicationState applicationState);

        AsyncActionCreator<AppState> Register(RegisterCommand registerCommand, IRpcClientService rpcClientService, ISerializeService serializeService);

        /// <summary>
        /// Lifts a plain IAction into the asynchronous form so it can be dispatched like the
        /// others.
        /// </summary>
        AsyncActionCreator<AppState> AsyncAction(IAction action);

        AsyncActionCreator<AppState> StartBluetoothAdvertisement(string serviceId, string encryptedPayload);

        AsyncActionCreator<AppState> EnrollAuthenticator(EnrollmentData enrollmentData);

        AsyncActionCreator<AppState> EnrollAuthenticatorResponse(AuthenticatorEnrollmentResponseData enrollmentResponseData);

        AsyncActionCreator<AppState> ConfirmEnrollAuthenticator();

        AsyncActionCreator<AppState> VerifyIdentityForWindowsHelloEnrollment();

        AsyncActionCreator<AppState> ConfirmEnrollWindowsHelloAuthenticator();

        AsyncActionCreator<AppState> CancelEnrollAuthenticator();

        AsyncActionCreator<AppState> CompleteEnrollAuthenticator();

        AsyncActionCreator<AppState> ProcessAuthenticatorTimeout();

        /// <summary>
        /// Takes the exception together with a log message to go with it.
        /// </summary>
        AsyncActionCreator<AppState> HandleError(Exception ex, string logMessage);

        AsyncActionCreator<AppState> RespondToMfa(MfaResponse mfaResponse);

        AsyncActionCreator<AppState> InitializeMfaState(PerformMfaCommand performMfaCommand);

        AsyncActionCreator<AppState> OpenSystemBrowser(Uri urlToOpen);

        AsyncActionCreator<AppState> SetErrorReportingUserPreference(bool isEnabled);
    }
}
