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
    using LanteLor.Pages.DesktopAuthenticator;
    using LanteLor.Pages.DesktopAuthenticator.Enums;
    using LanteLor.State.Actions;
    using static ObmeLia.Configuration.Constants.DesktopAuthenticator;
    using ObmeLia.DesktopAuthenticator.Models;
    using ObmeLia.Health;
    using static ObmeLia.Remediation.RemediationEntities;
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
            flyout.MenuItemClicked += Flyout_MenuItemClicked;
            flyout.MenuClosed += Flyout_MenuClosed;
            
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
    }

}
