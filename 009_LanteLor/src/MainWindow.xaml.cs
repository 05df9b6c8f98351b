using Redux;

namespace LanteLor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ObmeLia.Logging;
    using ObmeLia.Utilities.Services;
    using LanteLor.Components;
    using LanteLor.Pages;
    using LanteLor.State;
    using ObmeLia.DesktopAuthenticator.Enums;
    using LanteLor.Pages.DesktopAuthenticator;
    using LanteLor.Pages.DesktopAuthenticator.Enums;
    using LanteLor.Pages.Preferences;
    using LanteLor.State.Actions;
    using ObmeLia.Configuration.Constants.DesktopAuthenticator;
    using ObmeLia.DesktopAuthenticator.Models;
    using ObmeLia.Health;
    using ObmeLia.Remediation.RemediationEntities;
    using ObmeLia.Utilities;
    using ObmeLia.Utilities.Services;
    using ObmeLia.Utilities;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private static readonly ILog _logger = LogManager.GetLogger<MainWindow>();
        private bool _lockWindow;
        public bool LockWindow
        {
            get => _lockWindow;
            set => _lockWindow = value;
        }

        private IActionCreator _actionCreator;
        public IActionCreator ActionCreator
        {
            get => _actionCreator;
            private set => _actionCreator = value;
        }

        private MainWindowStateUpdater _stateUpdater;
        public MainWindowStateUpdater StateUpdater
        {
            get => _stateUpdater;
            private set => _stateUpdater = value;
        }

        private readonly IProcessService processService;
        private readonly IRegistryService registryService;
        private readonly ISystemService systemService;
        private readonly ILogLevelManager logLevelManager;
        private readonly IAutoUpdaterStateService autoUpdaterStateService;
        private readonly IAppIsLatestVersionService appIsLatestVersionService;
        private App app;

        private async Task GetCalriLiaStatus()
        {
            var store = app.Store;
            var status = await app.CalriLiaService.GetStatus();
            store.Dispatch(new CalriLiaStatusAction(status));
        }

        public MainWindow(IActionCreator actionCreator, IRegistryService registryService, IProcessService processService, ISystemService systemService, ILogLevelManager logLevelManager, IAutoUpdaterStateService autoUpdaterStateService, IAppIsLatestVersionService appIsLatestVersionService, IWin32Wrapper win32Wrapper)
        {
            Title = Apps.Client.GetTitle();
            ActionCreator = actionCreator;
            StateUpdater = new MainWindowStateUpdater(this, win32Wrapper);

            this.registryService = registryService;
            this.processService = processService;
            this.systemService = systemService;
            this.logLevelManager = logLevelManager;
            this.autoUpdaterStateService = autoUpdaterStateService;
            this.appIsLatestVersionService = appIsLatestVersionService;

            InitializeComponent();
            
            if (ShouldShowErrorReportingOptOutPage())
            {
                // Show the window for the user to provide there answer to error reporting
                StateUpdater.ShowWindow();
            }
            else
            {
                // Show the tray icon for health check experience
                StateUpdater.MinimizeWindow();
            }
        }

        /// <summary>
        /// Gets called when MainWindow is initialized
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="eventArgs">Arguments from the event</param>
        private void Window_Loaded(object sender, RoutedEventArgs eventArgs)
        {
            var app = Application.Current as App;

            if (app != null)
            {
                this.app = app;
                Dispatcher.Invoke(GetCalriLiaStatus);

                if (ShouldShowErrorReportingOptOutPage())
                {
                    StateUpdater.SetNavigation(GetErrorReportingOptOutPage());
                }
                else
                {
                    StateUpdater.SetNavigation(GetHealthCheckPage());
                }
            }

            if (LockWindow)
            {
                var desktopWorkingArea = SystemParameters.WorkArea;
                Left = desktopWorkingArea.Right - Width;
                Top = desktopWorkingArea.Bottom - Height;
            }
        }

        /// <summary>
        /// Gets called when the window available for dragging receives a mouse event
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Arguments from the event</param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!LockWindow)
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    DragMove();
                }
            }
        }

        /// <summary>
        /// Gets called when a key event arises that the window might not get
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Arguments from the event</param>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Gets called when window state changed
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Arguments from the event</param>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            switch (WindowState)
            {
                case WindowState.Normal:
                    {
                        if (mainFrame != null && mainFrame.Content is HealthCheck)
                        {
                            Dispatcher.Invoke(GetCalriLiaStatus);
                            app.Store.Dispatch(ActionCreator.PerformHealthCheck(true));
                        }
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Gets called when the window flyout button is clicked
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Arguments from the event</param>
        private void FlyoutButton_Click(object sender, RoutedEventArgs e)
        {
            flyout.Show(app.Store);
        }

        /// <summary>
        /// Gets called when a menu item in the window flyout is clicked
        /// </summary>
        /// <param name="item">Item that was clicked</param>
        private void Flyout_MenuItemClicked(NavigationFlyout.MenuItems item)
        {
            switch (item)
            {
                case NavigationFlyout.MenuItems.Home:
                    FlyoutNavigate(GetHealthCheckPage());
                    break;

                case NavigationFlyout.MenuItems.CalriLia:
                    var registeredScopes = app.Store.GetState().CalriLiaStatus.Status.RegisteredScopes.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
                    if (registeredScopes.Count > 0)
                    {
                        FlyoutNavigate(new CalriLiaRegisteredServers(app.Store, app.CalriLiaService, StateUpdater, registeredScopes));
                    }
                    else
                    {
                        FlyoutNavigate(new CalriLiaHome(app.Store, app.CalriLiaService, StateUpdater));
                    }
                    
                    break;

                case NavigationFlyout.MenuItems.Preferences:
                    FlyoutNavigate(GetPreferencesPage());
                    break;

                case NavigationFlyout.MenuItems.UIPalette:
                    break;

                case NavigationFlyout.MenuItems.Quit:
                    Application.Current.Shutdown();
                    break;

                default: break;
            }
        }

        /// <summary>
        /// Gets called when the window flyout closes
        /// </summary>
        private void Flyout_MenuClosed()
        {
        }

        /// <summary>
        /// Gets the preferences page for navigation
        /// </summary>
        private Preferences GetPreferencesPage()
        {
            return new Preferences(app.Store, registryService, processService, systemService, StateUpdater, logLevelManager, autoUpdaterStateService, appIsLatestVersionService, ActionCreator);
        }

        /// <summary>
        /// Navigates to a page and clears the stack for back navigation
        /// </summary>
        /// <param name="p">Page to go to</param>
        private void FlyoutNavigate(Page p)
        {
            StateUpdater.SetNavigationAndClearBackStack(p);
            flyout.Hide();
        }

        /// <summary>
        /// Get the health check page for navigation
        /// </summary>
        /// <returns>Health check page</returns>
        private HealthCheck GetHealthCheckPage()
        {
            return new HealthCheck(app.Store, ActionCreator, registryService, StateUpdater, processService);
        }

        /// <summary>
        /// Get the error reporting opt out page for navigation
        /// </summary>
        /// <returns>Error Reporting opt out page</returns>
        private ErrorReportingOptOut GetErrorReportingOptOutPage()
        {
            return new ErrorReportingOptOut(processService,ActionCreator, app.Store, StateUpdater, GetHealthCheckPage);
        }

        /// <summary>
        /// Determines if the error reporting opt out page should be displayed to the user.
        /// </summary>
        private bool ShouldShowErrorReportingOptOutPage()
        {
            if (!Windows.Foundation.Metadata.ApiInformation.IsTypePresent(Apps.Client.GetOperatingSystemErrorReporting()))
            {
                _logger.Warn(Apps.Client.GetThisAppCannotBeDisplayedInFocusMode());
                return false;
            }

            bool? machineErrorReportingEnabled = RegistryUtilities.GetIsErrorReportingEnabledMachinePreference(registryService);
            bool? userErrorReportingEnabled = RegistryUtilities.GetIsErrorReportingEnabledUserPreference(registryService);

            var isFocusModeActive = GetIsFocusModeActive();

            return !isFocusModeActive && machineErrorReportingEnabled == null && userErrorReportingEnabled == null;
        }

        private bool GetIsFocusModeActive()
        {
            bool isFocusModeActive = false;
            try
            {
                if (!Windows.UI.Shell.FocusSessionManager.IsSupported)
                {
                    _logger.Warn(Apps.Client.GetOperatingSystemFocusSessionsNotSupported());
                    return true;
                }

                isFocusModeActive = Windows.UI.Shell.FocusSessionManager.GetDefault().IsFocusActive;
            }
            catch (Exception e)
            {
                _logger.Warn(Apps.Client.GetOperatingSystemIssueWithFocusSessions(), e);

                // We default to true if an exception was thrown because since we couldn't tell if focus sessions were active and we don't want to continue the Error Reporting experience.
                return true;
            }

            return isFocusModeActive;
        }

        private void OpenUIPalette()
        {
            var uiPaletteNavigationModel = new UIPalette(page =>
            {
                StateUpdater.SetNavigation(page);
            }).WithSection(Apps.Client.GetDesktopAuthenticatorHeader()
                , (Apps.Client.GetDesktopAuthenticatorOkNoError(), () =>
                    {
                        app.Store.Dispatch(GetFakeEnrollAuthenticatorAction());

                        return new ConfirmAccount(app.Store, StateUpdater, app.ActionCreator);
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorRaisedErrorWithLinkButton(), () =>
                {
                    app.Store.Dispatch(GetFakeEnrollAuthenticatorAction());

                    return new AccountLinked(app.Store, StateUpdater, app.ActionCreator);
                }
                )
                , (Apps.Client.GetDesktopAuthenticatorRaisedNationalErrorWithLinkButton(), () =>
                    {
                        app.Store.Dispatch(GetFakeInitializeMfaStateAction());

                        return new MfaRequest(app.Store, StateUpdater, app.ActionCreator);
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorRaisedUnknownErrorWithLinkButton(), () =>
                    {
                        app.Store.Dispatch(GetFakeInitializeMfaStateAction(true));

                        return new MfaRequest(app.Store, StateUpdater, app.ActionCreator);
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorRaisedUnknownErrorWithStayHere(), () =>
                    {
                        return new MfaConfirmation(app.Store, app.ActionCreator, StateUpdater, MfaResponse.Accept);
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorRaisedUnknownErrorWithClose(), () =>
                    {
                        return new MfaConfirmation(app.Store, app.ActionCreator, StateUpdater, MfaResponse.Deny);
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorRaisedUnknownErrorWithDiagnostics(), () =>
                    {
                        return GetFakeAuthenticationErrorPage(new Exception(Apps.Client.GetSomethingWentWrong()));
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorCountdownFinished(), () =>
                    {
                        return new ConfirmWindowsHello(app.Store, StateUpdater, app.ActionCreator, ConfirmWindowsHelloMode.Enrollment, app.DesktopAuthenticatorService);
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorWindowsHelloThroughHealth(), () =>
                    {
                        return new EnableWindowsHello(app.Store, StateUpdater, app.ActionCreator, RemediationSource.DeviceHealth, app.DesktopAuthenticatorService);
                    }
                )
            ).WithSection(Apps.Client.GetCalriLiaV2Header()
                , (Apps.Client.GetCalriLiaOldApp(), () =>
                    {
                        var store = app.Store;
                        return new CalriLiaAlert(store, ActionCreator, registryService, StateUpdater, processService, Apps.Client.GetCalriLiaOldAppValnovanInformationModalBody(), Apps.Client.GetCalriLiaOldAppValnovanInformationModalBody());
                    }
                )
                , (Apps.Client.GetCalriLiaMDMOldApp(), () =>
                    {
                        var store = app.Store;
                        return new CalriLiaAlert(store, ActionCreator, registryService, StateUpdater, processService, Apps.Client.GetCalriLiaMdmOldAppValnovanInformationModalBody(), Apps.Client.GetCalriLiaMdmOldAppValnovanInformationModalBody());
                    }
                )
                , (Apps.Client.GetCalriLiaGeneralFallback(), () =>
                    {
                        return new CalriLiaAlert(app.Store, ActionCreator, registryService, StateUpdater, processService);
                    }
                )
            ).WithSection(Apps.Client.GetActionRequired()
                ,
                (Apps.Client.GetActionRequiredRemediationV2Criteria(), () =>
                    {
                        var entities = new List<RemediationEntity>();
                        entities.Add(RemediationEntity.Device);
                        entities.Add(RemediationEntity.Browser);
                        entities.Add(RemediationEntity.Plugin);
                        entities.Add(RemediationEntity.Flash);
                        entities.Add(RemediationEntity.OSUpdate);

                        var helpdeskText = Apps.Client.GetActionRequiredRemediationV2HelpdeskMessage();

                        (app.Store.GetState()).RemediationState.Failures = entities;
                        (app.Store.GetState()).RemediationState.HelpdeskText = helpdeskText;
                        (app.Store.GetState()).RemediationState.RequiredVersion = string.Empty;

                        return new ActionRequired(app.Store, ActionCreator, StateUpdater);
                    }
                )
                ,
                (Apps.Client.GetActionRequiredRemediationV2MdmCriteria(), () =>
                    {
                        var entities = new List<RemediationEntity>();
                        entities.Add(RemediationEntity.Device);
                        entities.Add(RemediationEntity.Browser);
                        entities.Add(RemediationEntity.Plugin);
                        entities.Add(RemediationEntity.Flash);
                        entities.Add(RemediationEntity.OSUpdate);

                        var helpdeskText = Apps.Client.GetActionRequiredRemediationV2MdmHelpdeskMessage();

                        (app.Store.GetState()).RemediationState.Failures = entities;
                        (app.Store.GetState()).RemediationState.HelpdeskText = helpdeskText;
                        (app.Store.GetState()).RemediationState.RequiredVersion = Apps.Client.GetActionRequiredElveMexMdmVersionRequired();

                        return new ActionRequired(app.Store, ActionCreator, StateUpdater);
                    }
                )
            ).WithSection(Apps.Client.GetUIDevTools()
                , (Apps.Client.GetUIDevToolsTestHealthCheckSucceedsUI(), () =>
                    {
                        var mockHealthData = UIPaletteUtilities.GetTestHealthCheckData(true);

                        var testHealthCheckData =
                            new HealthCheckData(
                                Apps.Client.GetUIDevToolsTestHealthCheckData(), null,
                                Apps.Client.GetUIDevToolsTestDesktopVersion(),
                                Apps.Client.GetUIDevToolsTestWindowsVersion(), 
                                Apps.Client.GetUIDevToolsTestWindowsBuildName(),
                                mockHealthData);

                        app.Store.Dispatch(new HealthCheckAction(testHealthCheckData));
                        return GetHealthCheckPage();
                    }
                )
                , (Apps.Client.GetUIDevToolsTestHealthCheckFailsUI(), () =>
                    {
                        var mockHealthData = UIPaletteUtilities.GetTestHealthCheckData(false);

                        var testHealthCheckData =
                            new HealthCheckData(
                                Apps.Client.GetUIDevToolsTestHealthCheckData(), null,
                                Apps.Client.GetUIDevToolsTestDesktopVersion(),
                                Apps.Client.GetUIDevToolsTestWindowsVersion(), 
                                Apps.Client.GetUIDevToolsTestWindowsBuildName(),
                                mockHealthData);

                        app.Store.Dispatch(new HealthCheckAction(testHealthCheckData));
                        return GetHealthCheckPage();
                    }
                )
            ).WithSection(Apps.Client.GetErrorReportingHeader()
                , (Apps.Client.GetOptOutView(), GetErrorReportingOptOutPage)
            ).WithSection(Apps.Client.GetNavigation()
                , (Apps.Client.GetHome(), GetHealthCheckPage)
                , (Apps.Client.GetCalriLiaHomeUI(), () => new CalriLiaHome(app.Store, app.CalriLiaService, StateUpdater))
                , (Apps.Client.GetCalriLiaRegisterUI(), () => new CalriLiaRegister(app.Store, app.CalriLiaService,StateUpdater))
                , (Apps.Client.GetPreferences(), GetPreferencesPage)
                , (Apps.Client.GetStartHealthCheckUIDev(), DisplayErrorBanner)
            );

            FlyoutNavigate(uiPaletteNavigationModel);
        }

        /// <summary>
        /// Displays an error banner
        /// </summary>
        private HealthCheck DisplayErrorBanner()
        {
            var errorItem = new CommunicationErrorBannerItem();
            app.Store.Dispatch(new ErrorBannerAddItemAction(errorItem));
            return GetHealthCheckPage();
        }

        /// <summary>
        /// Disables interactive controls
        /// </summary>
        private void DisableControls()
        {
            mainFrame.IsEnabled = false;
            flyoutButton.IsEnabled = false;
        }

        /// <summary>
        /// Enables interactive controls
        /// </summary>
        private void EnableControls()
        {
            mainFrame.IsEnabled = true;
            flyoutButton.IsEnabled = true;
        }

        /// <summary>
        /// Generate a fake exception error page
        /// </summary>
        /// <param name="exception">Exception to raise to user</param>
        private Page GetFakeAuthenticationErrorPage(Exception exception)
        {
            app.Store.Dispatch(new HandleErrorAction(exception));

            return new AuthenticatorError(app.Store, StateUpdater, app.ActionCreator, GetHealthCheckPage);
        }

        /// <summary>
        /// Generate a fake automated enrollment
        /// </summary>
        /// <returns>Enroll device action</returns>
        private EnrollAuthenticatorAction GetFakeEnrollAuthenticatorAction()
        {
            var enrollmentData = GetFakeEnrollmentData();
            var enrollAction = new EnrollAuthenticatorAction(enrollmentData);
            return enrollAction;
        }

        /// <summary>
        /// Generate a fake initialize state action for mfa
        /// </summary>
        /// <returns>Initialize mfa state action</returns>
        private InitializeMfaStateAction GetFakeInitializeMfaStateAction(bool useBiometrics = false)
        {
            var enrollment = GetFakeEnrollmentData();
            var mfaRequest = new AuthenticatorMfaData(new ObmeLia.Command.MfaRequestCommand(
                enrollment.TransactionId,
                enrollment.RequestTraceGroup,
                enrollment.AccountKey,
                enrollment.UserKey,
                new List<string> { enrollment.DesktopAuthenticatorKey },
                enrollment.AccountName,
                enrollment.EnrollmentUrl,
                new ObmeLia.Command.MfaRequestCommand.MfaRequestInfo(Apps.Client.GetMfaInformationValnovanCallerWindowsDevice(), string.Empty, string.Empty),
                new ObmeLia.Command.MfaRequestCommand.MfaRequestIntegrationInfo(Apps.Client.GetMfaInformationIntegrationWindowsDevice(), null, null),
                useBiometrics,
                false), enrollment.DesktopAuthenticatorKey, useBiometrics, false);

            var initializeMfaAction = new InitializeMfaStateAction(mfaRequest);
            return initializeMfaAction;
        }

        private AuthenticatorEnrollmentData GetFakeEnrollmentData()
        {
            var activationUri = new Uri(Apps.Client.GetMockDataMfaRequestUri());
            var enrollmentData =
                new AuthenticatorEnrollmentData(
                    Apps.Client.GetMockDataTransactionId(),
                    Guid.NewGuid(),
                    Apps.Client.GetMockDataAccountKey(),
                    Apps.Client.GetMockDataUserKey(),
                    Apps.Client.GetMockDataDaKey(),
                    activationUri,
                    null,
                    Apps.Client.GetMockDataAppKey(),
                    false,
                    false,
                    null);
            return enrollmentData;
        }
    }

}
