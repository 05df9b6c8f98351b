using ElveMex;
using LanteLor.Delegates;
using LanteLor.State.Actions;
using LanteLor.Utilities.Convert;
using LanteLor.Utilities.Services;
using ObmeLia.AgentUpdater.Models;
using ObmeLia.AgentUpdater.Services;
using ObmeLia.Command;
using ObmeLia.Communication;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.DesktopAuthenticator.Responses;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Enums;
using ObmeLia.Exceptions;
using ObmeLia.Extensions;
using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.Observers;
using ObmeLia.Operating_System;
using ObmeLia.Responses;
using ObmeLia.ScriptProxy;
using ObmeLia.SessionBridge.Messages;
using ObmeLia.Settings;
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
        private static ILog logger;
        private readonly IDeviceHealthReporter _deviceHealthReporter;
        private readonly IBluetoothDataExchangeService _bluetoothDataExchangeService;
        private readonly IDesktopAuthenticatorService _desktopAuthenticatorService;
        private readonly IUriHandler _uriHandler;
        private readonly IConfigurationService _configurationService;
        private readonly IProcessService _processService;
        private readonly IBaseHTTPClient _httpClient;
        private readonly IEndpointHealthAvailabilityService _endpointHealthAvailabilityService;
        private readonly IRegistryService _registryService;

        private readonly DispatcherInvoke<IAction> _dispatcherInvoke;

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
            string ukey = null) =>
            new AsyncActionCreator<AppState>(
                async (reduxDispatch, getState) =>
                {
                    logger.Info(LogCategory.DEBUG, "Performing Health Check");
                    var healthCheckCommand = new HealthCheckCommand()
                    {
                        CheckForOsUpdates = checkForOsUpdates,
                        CommunicationScheme = communicationScheme,
                        HttpOrigin = httpOrigin,
                        BrowserFilename = browserFilename,
                        BrowserProcessOwner = browserProcessOwner,
                        BrowserProcessUserSid = browserProcessUserSid,
                        DesktopSessionKey = desktopSessionKey,
                        BrowserProcessLookupTiming = browserProcessLookupTiming,
                        BrowserProcessInfoLookupTiming = browserProcessInfoLookupTiming,
                        BrowserProcessUserSidLookupTiming = browserProcessUserSidLookupTiming,
                        CustomAgentsUrl = customAgentsUrl,
                        CustomAgentsSha256 = customAgentsSha256,
                        Akey = akey,
                        Ukey = ukey
                    };

                    var healthReport = new HealthReport
                    {
                        HttpOrigin = healthCheckCommand.HttpOrigin ?? string.Empty,
                        BrowserFilename = healthCheckCommand.BrowserFilename ?? string.Empty,
                        BrowserProcessOwner = healthCheckCommand.BrowserProcessOwner ?? string.Empty,
                        BrowserProcessUserSid = healthCheckCommand.BrowserProcessUserSid ?? string.Empty,
                        DesktopSessionKey = healthCheckCommand.DesktopSessionKey ?? string.Empty
                    };

                    var initalState = getState();
                    // Read before the setup action fires. If setup moves the state to Closing,
                    // this run must still be treated as not already closing.
                    var isCloseAppAlreadyOpen = initalState.MainWindow.ApplicationState == ApplicationState.Closing;

                    // Captured before setup for the same reason. ShowingSpinner is treated as the
                    // state in which nothing has yet been sent to the bridge host.
                    var hasCommandBeenSenttoBridgeHost = initalState.MainWindow.ApplicationState != ApplicationState.ShowingSpinner;

                    AsyncActionCreator<AppState> setupAction = _redux.SetupDeviceHealthCheckAction(
                        healthCheckCommand.CheckForOsUpdates,
                        GetUpdateStatus(healthCheckCommand.CheckForOsUpdates),
                        healthCheckCommand.CommunicationScheme,
                        healthCheckCommand.AppVersion,
                        isCloseAppAlreadyOpen,
                        healthCheckCommand.HttpOrigin,
                        healthCheckCommand.BrowserFilename,
                        healthCheckCommand.BrowserProcessOwner,
                        healthCheckCommand.BrowserProcessUserSid,
                        healthCheckCommand.DesktopSessionKey,
                        healthCheckCommand.BrowserProcessLookupTiming,
                        healthCheckCommand.BrowserProcessInfoLookupTiming,
                        healthCheckCommand.BrowserProcessUserSidLookupTiming,
                        healthCheckCommand.Akey,
                        healthCheckCommand.Ukey);

                    await setupAction.Fire(reduxDispatch, getState);

                    // Device versions and the computer name are reset only when all three hold:
                    // the command has already gone to the bridge host (the state was not
                    // ShowingSpinner), this run checks for OS updates, and the state before setup
                    // was ReportingStatus. The test reads initalState, captured before setupAction
                    // ran, so later state changes do not affect it.
                    if (hasCommandBeenSenttoBridgeHost && healthCheckCommand.CheckForOsUpdates && initalState.MainWindow.ApplicationState == ApplicationState.ReportingStatus)
                    {
                        reduxDispatch(new ResetDeviceVersionsAction());

                        resetComputerNameAction();
                    }

                    // A second close request arriving while the app is already closing only
                    // dispatches MultipleCloseAppCommandAction. It skips device data, reporting
                    // and the identity check entirely.
                    if (isCloseAppAlreadyOpen)
                    {
                        reduxDispatch(new MultipleCloseAppCommandAction());
                        return;
                    }

                    bool hasReceivedPassword = this.hasReceivedPassword();

                    string manifestInstallPath = _processService.GetCurrentExecutableDir();
                    string userInstallPath = _configurationService.GetApplicationInstallPath();

                    // check for agent updates
                    bool areAgentUpdatesAvailable = _redux.CheckForUpdates(reduxDispatch, healthCheckCommand.CheckForOsUpdates);

                    // The measure returned here is started and stopped. A second
                    // ActionCreatorMeasureAction("BuildDeviceData") is created below only to
                    // dispatch its Stop action.
                    var actionCreator = logger.ActionCreatorMeasureAction("BuildDeviceData");
                    reduxDispatch(actionCreator.Start());
                    healthReport.CompletedDeviceData = await _deviceHealthReporter.BuildDeviceData(
                                reduxDispatch,
                                (desktopAuthenticatorInfo) => desktopAuthenticatorInfo,
                                new List<string> { manifestInstallPath, userInstallPath },
                                healthCheckCommand.CheckForOsUpdates);

                    actionCreator.Stop();
                    reduxDispatch(logger.ActionCreatorMeasureAction("BuildDeviceData").Stop());

                    var currentState = getState();

                    // The OS update path runs early only when all of these hold: an update check
                    // was requested, the status code is strictly between 200 and 300 (200 itself
                    // is excluded), the app is not already reporting, group policy is Configured,
                    // and the message is not "wuauclt installed".
                    if (healthCheckCommand.CheckForOsUpdates
                        && currentState.Settings.OSUpdateStatus.StatusCode > 200 && currentState.Settings.OSUpdateStatus.StatusCode < 300
                        && currentState.MainWindow.ApplicationState != ApplicationState.ReportingStatus
                        && gpUpdateSettings == GroupPolicyEnum.Configured
                        && currentState.Settings.OSUpdateStatus.Message != "wuauclt installed"
                        )
                    {
                        CheckForOsUpdates(reduxDispatch, healthReport, healthCheckCommand, _deviceHealthReporter, !healthCheckCommand.CheckForOsUpdates, manifestInstallPath, userInstallPath);
                    }

                    reduxDispatch(new DeviceInfoLookupTimingAction(stopWatch.OsBrowserLogStopWatchLookup()));

                    var (browserTrustedDomainList, systemBrowser) = await BuildBrowserSettings(reduxDispatch, healthCheckCommand);

                    // Every device is given its browser trusted-domain list before reporting. A
                    // missing list value becomes an empty string, so that the field is never null.
                    // Windows devices carry Chrome, Edge and Firefox; Mac and Linux devices carry
                    // only Chrome and Firefox.
                    foreach (var device in healthReport.CompletedDeviceData)
                    {
                        // populate list of browser trusted domains
                        if (device is ValnovanWindowsDevice windowsDevice)
                        {
                            if (windowsDevice.ChromeInfo != null)
                            {
                                windowsDevice.ChromeInfo.BrowserSetting.TrustedDomains =
                                    browserTrustedDomainList[BrowserApplicationType.Chrome] ?? string.Empty;
                            }

                            if (windowsDevice.EdgeInfo != null)
                            {
                                windowsDevice.EdgeInfo.BrowserSetting.TrustedDomains =
                                    browserTrustedDomainList[BrowserApplicationType.Edge] ?? string.Empty;
                            }

                            if (windowsDevice.FirefoxInfo != null)
                            {
                                windowsDevice.FirefoxInfo.BrowserSetting.TrustedDomains =
                                    browserTrustedDomainList[BrowserApplicationType.Firefox] ?? string.Empty;
                            }
                        }
                        else if (device is ValnovanMacDevice macDevice)
                        {
                            if (macDevice.ChromeInfo != null)
                            {
                                macDevice.ChromeInfo.BrowserSetting.TrustedDomains =
                                    browserTrustedDomainList[BrowserApplicationType.Chrome] ?? string.Empty;
                            }

                            if (macDevice.FirefoxInfo != null)
                            {
                                macDevice.FirefoxInfo.BrowserSetting.TrustedDomains =
                                    browserTrustedDomainList[BrowserApplicationType.Firefox] ?? string.Empty;
                            }
                        }
                        else if (device is ValnovanLinuxDevice linuxDevice)
                        {
                            if (linuxDevice.ChromeInfo != null)
                            {
                                linuxDevice.ChromeInfo.BrowserSetting.TrustedDomains =
                                    browserTrustedDomainList[BrowserApplicationType.Chrome] ?? string.Empty;
                            }

                            if (linuxDevice.FirefoxInfo != null)
                            {
                                linuxDevice.FirefoxInfo.BrowserSetting.TrustedDomains =
                                    browserTrustedDomainList[BrowserApplicationType.Firefox] ?? string.Empty;
                            }
                        }

                        // Authenticators is never left null after this loop. Later consumers of
                        // the report can enumerate it without a null check.
                        if (device.Authenticators == null)
                        {
                            device.Authenticators = new List<IAuthenticatorInfo>();
                        }
                    }

                    reduxDispatch(new SetOperatingSystemSettingsAction(systemBrowser, isClipboardHostAuthorized: _desktopAuthenticatorService.ClipboardHostInfo.IsAuthorized));

                    if (healthCheckCommand.CheckForOsUpdates)
                    {
                        await _redux.GetOsUpdateStatus(reduxDispatch, getState);
                    }

                    //Waiting for browser lookup to complete in BuildBrowserSettings method above
                    browserSettingBrowerLookup.Stop();

                    reduxDispatch(new DeviceLookupTiming() { BrowserLookup = logger.LogTime(browserSettingBrowerLookup) });

                    logger.ActionCreatorMeasureAction("WaitForHelloAuthenticatorAndOverrideData");
                    var awaitableAction = _redux.WaitForHelloAuthenticatorAndOverrideData();
                    reduxDispatch(logger.ActionCreatorMeasureAction("WaitForHelloAuthenticatorAndOverrideData").Start());

                    await awaitableAction.Fire(reduxDispatch, getState);

                    reduxDispatch(logger.ActionCreatorMeasureAction("WaitForHelloAuthenticatorAndOverrideData").Stop());

                    await _redux.VerifyIdentity(reduxDispatch, hasReceivedPassword || hasDesktopSessionKey, _desktopAuthenticatorService.DesktopAuthenticatorInfo).Fire(reduxDispatch, getState);

                    // Identity verification can itself move the app to ReportingStatus. When it
                    // does, the report has already been handled, so agent update and the initial
                    // action are skipped.
                    if (getState().MainWindow.ApplicationState == ApplicationState.ReportingStatus)
                    {
                        return;
                    }

                    // There is one ControlIsKeyPolicy per Windows device. An entry is null where
                    // ChromeInfo is missing. The whole sequence is null if the device data is
                    // null.
                    IEnumerable<string> controlIsKeyPolicies = healthReport?
                        .CompletedDeviceData?
                        .OfType<ValnovanWindowsDevice>()
                        .Select(device => device?.ChromeInfo?.ControlIsKeyPolicy);

                    (IEnumerable<AvailableUpdateSettings> availableUpdateSettings,
                        AgentUpdateStatus agentUpdateStatus,
                        IDictionary<UpdateableComponent, ComponentUpdateSettings> updateComponentSettings) = await _redux.GetAgentUpdateStatus(reduxDispatch, getState, hasReceivedPassword, healthCheckCommand.AppVersion, areAgentUpdatesAvailable, controlIsKeyPolicies, healthCheckCommand.CustomAgentsUrl, healthCheckCommand.CustomAgentsSha256);

                    // Sampled right after the agent update status call. Below, the state is read
                    // again, and the timeout branch runs only if the app is still on the update
                    // page.
                    var isStuckOnUpdatePage = getState().MainWindow.ApplicationState == ApplicationState.AutoUpdatingAgent;

                    // Silent mode applies when any Mac device is present in the report.
                    bool checkForSilentMode = healthReport.CompletedDeviceData.Count(x => x is ValnovanMacDevice) > 0;

                    // False when InstallPath is null. The check is a plain prefix match against
                    // the user install directory.
                    bool isDesktopInstalledOnUserMacHome = getState().Settings.InstallPath?.StartsWith(userInstallPath) ?? false;

                    // Uses the first Mac device only. It is true for macOS 13, or for macOS 12
                    // when the keychain has no Windows Hello or enclave key.
                    bool isThisMacOs13OrMacos12WithKeychainWithNoSecureEnclave = healthReport.CompletedDeviceData.Count(x => x is ValnovanMacDevice) > 0
                        && ((healthReport.CompletedDeviceData.FirstOrDefault(x => x is ValnovanMacDevice) as ValnovanMacDevice).Version.OSName == OSName.MacOS13
                            || ((healthReport.CompletedDeviceData.FirstOrDefault(x => x is ValnovanMacDevice) as ValnovanMacDevice).Version.OSName == OSName.MacOS12
                               && !(healthReport.CompletedDeviceData.FirstOrDefault(x => x is ValnovanMacDevice) as ValnovanMacDevice).Keychain.HasWindowsHelloOrEnclaveKey));

                    reduxDispatch(new UpdateComponentSettingsAction
                    {
                        AppAccessSettings = updateComponentSettings,
                        IsDesktopInstalledOnUserMacHome = isDesktopInstalledOnUserMacHome,
                        IsThisMacOs13OrMacos12WithKeychainWithNoSecureEnclave = isThisMacOs13OrMacos12WithKeychainWithNoSecureEnclave
                    });
                    if (isStuckOnUpdatePage && getState().MainWindow.ApplicationState == ApplicationState.AutoUpdatingAgent)
                    {
                        // "NotInstalledOrUserCancelled" means the user declined or the install did
                        // not happen. In that case the failure flag is cleared and no failure
                        // dialog or timer is started.
                        if (getState().MainWindow.AgentUpdateStatus.Message != "NotInstalledOrUserCancelled")
                        {
                            // On Mac the failure is deferred. After 7 seconds, if the state is
                            // still AutoUpdatingAgent, the status is rewritten to
                            // NotInstalledOrUserCancelled / "wuauclt timeout" and reported once
                            // without retry. The continuation is not awaited, so this method
                            // returns before it runs.
                            if (checkForSilentMode)
                            {
                                // set to FailedDialog after 7 seconds if still on AutoUpdatingAgent page
                                TimeSpan delay = TimeSpan.FromSeconds(7);
                                // The status object is captured now but mutated inside the delayed
                                // continuation. Because the same instance is written into the
                                // report, the report carries the timeout values.
                                AgentUpdateStatus delayedAgentUpdateStatus = getState().MainWindow.AgentUpdateStatus;

                                Task.Delay(delay).ContinueWith(t =>
                                {
                                    var stateAfterDelay = getState();
                                    if (stateAfterDelay.MainWindow.ApplicationState == ApplicationState.AutoUpdatingAgent)
                                    {
                                        delayedAgentUpdateStatus.Code = AgentUpdateCode.NotInstalledOrUserCancelled;
                                        delayedAgentUpdateStatus.Message = "wuauclt timeout";
                                        healthReport.AgentUpdateStatus = delayedAgentUpdateStatus;
                                        ReportHealthData(new HealthReportCommand(healthReport, retryReportingHealthData: false), null, null).Fire(reduxDispatch, getState);
                                    }
                                }
                                );
                            }
                            else
                            {
                                logger.Info(LogCategory.DEBUG, "Set state from 'AutoUpdatingAgent' to 'FailedDialog' due to 30s timeout in _redux.CheckForUpdateThenAgentUpdater or _redux.CheckForUpdateThenUpdateMac");
                                healthReport.AgentUpdateStatus = agentUpdateStatus;
                                reduxDispatch(new TransitionToFailedDialogAction(agentUpdateStatus));
                            }
                        }
                        else
                        {
                            returnValFailedInstallationSet = false;
                        }
                        CheckForDesktopAccessPolicy(reduxDispatch, healthReport, healthCheckCommand, manifestInstallPath);
                        logger.Info(LogCategory.DEBUG, "State 12: Report Status");
                        // This early path reports immediately and returns. It does not dispatch
                        // the initial action, and it skips the final OS update check.
                        await _redux.ReportHealthData(new HealthReportCommand(healthReport, retryReportingHealthData: false), null).Fire(reduxDispatch, getState);
                        return;
                    }

                    if (checkForSilentMode)
                    {
                        CheckForSilentMode(reduxDispatch, healthReport, healthCheckCommand, manifestInstallPath, userInstallPath);
                    }
                    CheckForDesktopAccessPolicy(reduxDispatch, healthReport, healthCheckCommand, manifestInstallPath);

                    IAction action = _redux.CreateInitalAction(
                        healthCheckCommand.DesktopSessionKey,
                        healthCheckCommand.Ukey,
                        healthCheckCommand.Akey,
                        healthCheckCommand.CommunicationScheme,
                        availableUpdateSettings,
                        isCloseAppAlreadyOpen,
                        areAgentUpdatesAvailable);

                    reduxDispatch(action);

                    // The final argument is the negation of CheckForOsUpdates. The call is made
                    // whether or not the earlier conditional OS update call already ran.
                    CheckForOsUpdates(reduxDispatch, healthReport, healthCheckCommand, _deviceHealthReporter, !healthCheckCommand.CheckForOsUpdates, manifestInstallPath, userInstallPath);
                });

        public AsyncActionCreator<AppState> ReportHealthData(
            HealthReportCommand healthReportCommand,
            IRpcClientService rpcClientService,
            ISerializeService serializeService) =>
            new AsyncActionCreator<AppState>(
                async (reduxDispatch, getState) =>
                {
                    // ConfigureAwait(false) means the dispatches below may run off the UI thread.
                    IValnovanResponse response =
                        await _deviceHealthReporter.SendDeviceHealthData(healthReportCommand.HealthReport).ConfigureAwait(false);

                    reduxDispatch(new HealthReportReceivedAction() { HealthReport = healthReportCommand.HealthReport, Response = response });

                    // Polling starts and the state changes to ReportingStatus only after the
                    // server response has been dispatched into the store.
                    reduxDispatch(new StartPollingHealthStatusAction());
                    reduxDispatch(new UpdateApplicationStateAction { ApplicationState = ApplicationState.ReportingStatus });

                    StopIdleTimer();
                });

        public AsyncActionCreator<AppState> ReportHealthDataReceivedFromBridgeHost(
            HealthReportRequest healthReportRequest) =>
            new AsyncActionCreator<AppState>(
                async (reduxDispatch, getState) =>
                {
                    var healthReport = healthReportRequest.HealthReport;

                   logger.Info(LogCategory.DEBUG, "Reporting Health Data - AppData.LaunchSource: " + ("" + healthReportRequest.AppData.LaunchSource));
                    logger.Info(LogCategory.DEBUG, "Total devices reported from Session Bridge: " + healthReport.CompletedDeviceData.Count);

                    // The mouse-event toggle is dispatched only when the requested status differs
                    // from the current one, so repeated reports with the same value do nothing. A
                    // null registry value leaves mouse events unchanged.
                    if (healthReportRequest.CurrentRegistryKeyValue != null)
                    {
                        logger.Info(LogCategory.DEBUG, "Got CurrentRegistryKeyValue: {0}", (healthReportRequest.CurrentRegistryKeyValue == null ? "Null" : ("Status: " + healthReportRequest.CurrentRegistryKeyValue.Status + ", Message: " + healthReportRequest.CurrentRegistryKeyValue.Message)));

                        if (healthReportRequest.CurrentRegistryKeyValue != null && healthReportRequest.CurrentRegistryKeyValue.Status && !getState().MouseActivity.MouseEventsDisabled)
                        {
                            reduxDispatch(new EnableMouseEventsAction());
                        }
                        else if (healthReportRequest.CurrentRegistryKeyValue != null && !healthReportRequest.CurrentRegistryKeyValue.Status && getState().MouseActivity.MouseEventsDisabled)
                        {
                            reduxDispatch(new DisableMouseEventsAction());
                        }
                    }

                    // The final argument, true, marks this data as coming from the bridge host
                    // rather than from a local health check.
                    reduxDispatch(new PerformActionsOnBrowserHelloMessageAction(healthReport.ComputerName,
                              healthReport.StartingUserName,
                              healthReport.CompletedDeviceData,
                              healthReportRequest.AgentUpdateStatus,
                              healthReportRequest.AppData,
                              healthReportRequest.ExtensionData,
                              healthReportRequest.ButtonTimings,
                              true));
                });

        public AsyncActionCreator<AppState> CloseApp(
            string callingProcessFileName,
            int closeAppRetryInterval,
            ApplicationState applicationState) =>
            new AsyncActionCreator<AppState>(
                async (reduxDispatch, getState) =>
                {
                    logger.Info(LogCategory.DEBUG, "Close app called");
                    // The pending update status is sent to the bridge host before closing, so the
                    // host knows the outcome of an interrupted agent or OS update. Other states
                    // close without sending anything.
                    switch (applicationState)
                    {
                        case ApplicationState.AutoUpdatingAgent:
                            logger.Info(LogCategory.DEBUG, "Sending upgrade status to BridgeHost. AgentUpdateStatus:{0}", getState().MainWindow.AgentUpdateStatus);
                            await _redux.SendUpdateStatus(reduxDispatch, null, getState().MainWindow.CommunicationScheme);
                            break;
                        case ApplicationState.OSUpdate:
                        case ApplicationState.OSUpdateError:
                            logger.Info(LogCategory.DEBUG, "Sending upgrade status to BridgeHost. Osupdatestatus:{0}", getState().MainWindow.OSUpdateStatus);
                            await _redux.SendOsUpdateStatus(reduxDispatch, null, getState().MainWindow.CommunicationScheme);
                            break;
                        default:
                            break;
                    }

                    // The completion signal and the retry loop run concurrently. This action
                    // finishes only when both tasks have ended.
                    await Task.WhenAll(
                        CloseAppRetryComplete(reduxDispatch, true),
                        CloseAppRetry(reduxDispatch, closeAppRetryInterval));
                });

        public AsyncActionCreator<AppState> Register(
            RegisterCommand registerCommand,
            IRpcClientService rpcClientService,
            ISerializeService serializeService) =>
            new AsyncActionCreator<AppState>(
                async (reduxDispatch, getState) =>
                {
                    try
                    {
                        IValnovanResponse response = await _deviceHealthReporter.ActivateDeviceHealthClient(registerCommand.DeviceHealthClientData).ConfigureAwait(false);

                        reduxDispatch(new RegistrationResponseReceivedAction { RegistrationResponse = response as RegistrationResponse });
                    }
                    catch (BadRequestException ex)
                    {
                        // This is the contracted behavior when a client tries to reregister
                        if (ex.ExceptionError.Message == "registration_exists")
                        {
                            reduxDispatch(new AlreadyRegisteredAction());
                        }
                        else
                        {
                            // throw ex resets the stack trace to this point. The original throw
                            // site is lost from the rethrown exception.
                            throw ex;
                        }
                    }
                });

        public AsyncActionCreator<AppState> AsyncAction(IAction action) =>
            new AsyncActionCreator<AppState>((reduxDispatch, getState) => Task.FromResult(DispatchToStore(reduxDispatch, action)));

        /// <summary>
        /// Every store dispatch goes through _dispatcherInvoke, so the callback is run by the
        /// dispatcher delegate rather than directly on the calling thread.
        /// </summary>
        private IAction DispatchToStore(Dispatcher dispatcher, IAction action) => _dispatcherInvoke(() => dispatcher(action));

        private void DispatchToUIThread(Action callback) => _dispatcherInvoke(() =>
        {
            callback();

            // The delegate returns an IAction. Void callbacks return null to satisfy the
            // signature.
            return null;
        });

        /// <summary>
        /// Create asynchronous action to start the bluetooth advertisement to look for Valnovan Mobile.
        /// </summary>
        /// <param name="serviceId">The Service Id to pass to the bluetooth advertisement.</param>
        /// <param name="encryptedPayload"> The encrypted payload to be sent with the advertisement.</param>
        /// <returns></returns>
        public AsyncActionCreator<AppState> StartBluetoothAdvertisement(
            string serviceId,
            string encryptedPayload) =>
                new AsyncActionCreator<AppState>(
                    async (reduxDispatch, getState) =>
                    {
                        reduxDispatch(_redux.SetBluetoothStatus(BluetoothStatus.ActiveListening));

                        // Get the data back from the advertisement.
                        HttpResponseMessage response =
                            await _bluetoothDataExchangeService.StartAdvertisement(serviceId, encryptedPayload).ConfigureAwait(false);

                        // Parse the data and dispatch the action
                        string payload = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        reduxDispatch(new ProcessBluetoothDataAction(payload));

                        // Processing the payload may already have changed the Bluetooth status,
                        // for example to a cancel or error. The status moves to
                        // ConnectionCompleted only if it is still ActiveListening.
                        if (getState().MainWindow.BluetoothStatus is BluetoothStatus.ActiveListening)
                        {
                            reduxDispatch(_redux.SetBluetoothStatus(BluetoothStatus.ConnectionCompleted));
                        }
                    });

        public AsyncActionCreator<AppState> EnrollAuthenticator(
            EnrollmentData enrollmentData) =>
                new AsyncActionCreator<AppState>(
                    async (reduxDispatch, getState) =>
                    {
                    logger.Info(LogCategory.DEBUG, "Enrolling Start");
                    HttpResponseMessage response =
                        await _desktopAuthenticatorService.StartEnrollment(enrollmentData).ConfigureAwait(false);

                        await HandleResponse<AuthenticatorEnrollmentResponseData>(
                            reduxDispatch, getState, response, processJson: (data) => reduxDispatch(new AuthenticatorEnrollmentCompleteAction {
                                EnrollmentResponseData = data
                            }));
                    });

        public AsyncActionCreator<AppState> ConfirmEnrollAuthenticator() =>
                new AsyncActionCreator<AppState>(
                    async (reduxDispatch, getState) =>
                    {
                    logger.Info(LogCategory.DEBUG, "Waiting for Reporting Health Data");

                    HttpResponseMessage response =
                    await _desktopAuthenticatorService.ConfirmEnrollment(_desktopAuthenticatorService.DesktopAuthenticatorInfo.CurrentPassword, _pollingHealthStatus).ConfigureAwait(false);

                    await HandleResponse<EnrollmentEmpty>
                            (reduxDispatch, getState, response, processJson: (data) =>
                        {
                            reduxDispatch(new AuthenticatorEnrollmentConfirmedAction());
                        });

                    logger.Info(LogCategory.DEBUG, "User has enrolled");
                });

        public AsyncActionCreator<AppState> VerifyIdentityForWindowsHelloEnrollment() =>
                new AsyncActionCreator<AppState>(
                    async (reduxDispatch, getState) =>
                    {

                    logger.Info(LogCategory.DEBUG, "Verify Identity For Windows Hello Enrollment $$");
                    // A null IsWindowsHelloCapable is treated as not capable. In that case the
                    // flow falls back to Bluetooth FIDO2 key registration.
                    reduxDispatch(_desktopAuthenticatorService.DesktopAuthenticatorInfo.IsWindowsHelloCapable.HasValue && _desktopAuthenticatorService.DesktopAuthenticatorInfo.IsWindowsHelloCapable.Value
                            ? new SetVerifyIdentityMethodAction { VerifyIdentityMethod = VerifyIdentityMethodType.WindowsHello, WindowsHelloMethod = WindowsHelloVerifyMethodType.WindowsHelloPrompt }
                            : new SetVerifyIdentityMethodAction { VerifyIdentityMethod = VerifyIdentityMethodType.WindowsHello, WindowsHelloMethod = WindowsHelloVerifyMethodType.BluetoothFido2KeyRegistration });
                    });

        public AsyncActionCreator<AppState> ConfirmEnrollWindowsHelloAuthenticator() =>
               new AsyncActionCreator<AppState>(
                   async (reduxDispatch, getState) =>
                   {
                       AppState newState = getState();

                       string currentPassword = _desktopAuthenticatorService.DesktopAuthenticatorInfo.CurrentPassword;
                       // Throws if CurrentPassword is null, because Length is read without a null
                       // check.
                       logger.Info(LogCategory.DEBUG, "Confirming Authenticator Enrollment - Length of CurrentPassword: " + ("" + currentPassword.Length));

                       if (string.IsNullOrEmpty(newState.PasswordAuthenticator.Value))
                       {
                           logger.Info(LogCategory.DEBUG, "State Length of CurrentPassword: " + "false");
                       }
                       else
                       {
                           logger.Info(LogCategory.DEBUG, "State Length of CurrentPassword: " + ("true" + newState.PasswordAuthenticator.Value.Length));
                       }

                       // Only the Bluetooth FIDO2 registration path confirms with the server. Any
                       // other method simply clears the response data and stops.
                       if (newState.PasswordAuthenticator.WindowsHelloVerifyMethod != WindowsHelloVerifyMethodType.BluetoothFido2KeyRegistration)
                       {
                           reduxDispatch(new SetWindowsHelloResponseDataAction { WindowsHelloResponseData = null });

                           return;
                       }

                       string enrollmentPublicKey = newState.PasswordAuthenticator.EnrollmentPublicKey;
                       string enrollmentCredentialId = newState.PasswordAuthenticator.EnrollmentCredentialId;
                       logger.Info(LogCategory.DEBUG, "Confirming Windows Hello Enrollment - Length of EnrollmentCredentialId and EnrollmentPublicKey: " + enrollmentCredentialId?.Length + ", " + enrollmentPublicKey?.Length);

                       // Without both the public key and the credential id there is nothing to
                       // confirm. The method returns without dispatching, so the state is left as
                       // it is.
                       if (string.IsNullOrEmpty(enrollmentPublicKey) || string.IsNullOrEmpty(enrollmentCredentialId))
                       {
                           logger.Info(LogCategory.DEBUG, "WindowsHello enrollment key not available");

                           return;
                       }

                       HttpResponseMessage response =
                           await _desktopAuthenticatorService.ConfirmWindowsHelloEnrollment(
                               currentPassword,
                               enrollmentPublicKey,
                               enrollmentCredentialId).ConfigureAwait(false);

                       await HandleResponse<WindowsHelloResponseData>(
                           reduxDispatch, getState, response,
                           badRequestCallback: (errorResponse) => newState.PasswordAuthenticator.WindowsHelloResponseData = errorResponse,
                           processJson: (data) =>
                           reduxDispatch(new SetWindowsHelloResponseDataAction { WindowsHelloResponseData = data }));
                   });

        public AsyncActionCreator<AppState> EnrollAuthenticatorResponse(
            AuthenticatorEnrollmentResponseData enrollmentResponseData) =>
                new AsyncActionCreator<AppState>(
                    async (reduxDispatch, getState) =>
                    {
                    logger.Info(LogCategory.DEBUG, "In Enroll Authenticator Response: " + enrollmentResponseData.UserEmail);

                    AuthenticatorEnrollmentResponseData result =
                        await _desktopAuthenticatorService.EnrollmentResponse(enrollmentResponseData).ConfigureAwait(false);

                        // A null result means no enrollment code was returned, and no action is
                        // dispatched.
                        if (result != null)
                        {
                            reduxDispatch(new AuthenticatorEnrollmentCodeReceivedAction
                            {
                                DesktopAuthenticatorInfo = result.DesktopAuthenticatorInfo,
                                ClipboardHostInfo = result.ClipboardHostInfo,
                                WindowsHelloInfo = result.WindowsHelloInfo,
                                PasswordToken = result.PasswordToken,
                                EnrollmentSignatureToken = result.EnrollmentSignatureToken
                            });
                        }

                        return;
                    });

        public AsyncActionCreator<AppState> CancelEnrollAuthenticator() =>
                new AsyncActionCreator<AppState>(
                    async (reduxDispatch, getState) =>
                    {
                    HttpResponseMessage response =
                        await _desktopAuthenticatorService.CancelEnrollment().ConfigureAwait(false);

                        await HandleResponse<EnrollmentEmpty>(
                            reduxDispatch, getState, response, processJson: data => reduxDispatch(new CancelEnrollmentAction()));
                    });

        public AsyncActionCreator<AppState> CompleteEnrollAuthenticator() =>
                new AsyncActionCreator<AppState>(
                    async (reduxDispatch, getState) =>
                    {
                    // Yields so that the completion dispatch runs as a continuation rather than
                    // synchronously inside the caller.
                    await Task.Yield();

                        reduxDispatch(new CompleteEnrollmentAction());
                    });

        // Handling MFA requests

        public AsyncActionCreator<AppState> RespondToMfa(
            MfaResponse mfaResponse) =>
                new AsyncActionCreator<AppState>(
                    async (reduxDispatch, getState) =>
                    {
                    HttpResponseMessage response = await _bridgeHostService.MfaResponse(mfaResponse).ConfigureAwait(false);

                        await HandleResponse<EmptyResponse>(reduxDispatch, getState, response);
                    });

        /// <summary>
        /// Set the SubSessionId property of the MFA state. This will trigger opening MFA in a new browser window
        /// </summary>
        /// <param name="performMfaCommand">Value object that holds the SubSessionId for the MFA window and additional starting data should it trigger VerifyIdentity</param>
        /// <returns>AsyncActionCreator</returns>
        public AsyncActionCreator<AppState> InitializeMfaState(
            PerformMfaCommand performMfaCommand) =>
                new AsyncActionCreator<AppState>(
                    (reduxDispatch, getState) =>
                    {
                        var action = _redux.InitializeMfa(performMfaCommand);
                        return action.Fire(reduxDispatch, getState);
                    });

        /// <summary>
        /// Reset EnrollmentCode, set state to UnEnrolled (to error it out), and process BluetoothStatus.ForceCancel
        /// </summary>
        /// <returns>Define an AsyncActionCreator to enable state change and trigger.</returns>
        public AsyncActionCreator<AppState> ProcessAuthenticatorTimeout() =>
            new AsyncActionCreator<AppState>(ProcessAuthenticatorTimeoutHandler);

        /// <summary>
        /// Opens the url in the current user's default browser.
        /// </summary>
        /// <param name="urlToOpen">The url to open.</param>
        /// <returns>Define an AsyncActionCreator to open the url.</returns>
        public AsyncActionCreator<AppState> OpenSystemBrowser(Uri urlToOpen) =>
            new AsyncActionCreator<AppState>(
                (reduxDispatch, getState) =>
                {
                    _processService.OpenSystemBrowser(urlToOpen);

                    // Returns a null Task rather than a completed one. Callers awaiting Fire must
                    // allow for this.
                    return null;
                });

        /// <summary>
        /// Sets the status for Error Reporting.
        /// </summary>
        /// <param name="isEnabled">Boolean whose value represents the status for Error Reporting.</param>
        /// <returns>Define an AsyncActionCreator to Set status for whether Error Reporting is Enabled or Disabled</returns>
        public AsyncActionCreator<AppState> SetErrorReportingUserPreference(
            bool isEnabled) =>
                new AsyncActionCreator<AppState>(
                    (reduxDispatch, getState) =>
                    {
                        _serviceRegister.Resolve<ISerializeService>().SetErrorReportingUserPreference(isEnabled);

                        reduxDispatch(_redux.SetErrorReportingUserPreference(isEnabled));

                        // Returns a task that completes after a 1 ms delay, so callers have
                        // something to await.
                        return Task.Delay(TimeSpan.FromMilliseconds(1));
                    });

        public AsyncActionCreator<AppState> HandleError(
            Exception ex,
            string logMessage) =>
                new AsyncActionCreator<AppState>(
                    (reduxDispatch, getState) => HandleError(reduxDispatch, ex, logMessage));

        private Task HandleError(Dispatcher dispatcher, Exception ex, string logMessage)
        {
            // The error is logged and reported first. It is then recorded in the store before the
            // error command is handed to the URI handler, whose task is returned.
            logger.ErrorAndReport(logMessage, ex);

            DispatchToStore(dispatcher, new HandleErrorAction(ex));

            return _uriHandler.HandleCommand(new HandleErrorCommand { Exception = ex });
        }
    }
}
