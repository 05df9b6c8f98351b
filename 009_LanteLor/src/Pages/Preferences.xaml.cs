/*
 * Backs a WPF preferences page whose checkboxes, labels and links bind to the properties below.
 * The constructor decides which options are visible from the registry and the auto-updater state.
 * Page_Loaded then fills the checkbox values and version text, and asynchronously asks whether the
 * running version is the latest. Property setters raise no notifications, so each change made
 * after construction is followed by an explicit RenderPropertyChange with the bound property name.
 * Checkbox click handlers write the new value back to the registry, the log level manager, the
 * Redux store or, for auto updates, an elevated helper process.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Redux;
using LanteLor.Resources;
using LanteLor.State;
using ObmeLia.Enums;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using LanteLor.Apps;

namespace LanteLor.Pages
{
    public partial class Preferences : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances; used for debug traces of preference changes and for errors
        /// caught in the load, version check and toggle paths.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger<Preferences>();

        /// <summary>
        /// Supplies the application version for the version label and the up-to-date check, and
        /// receives the error reporting preference action.
        /// </summary>
        private readonly IStore<AppState> _store;
        private readonly IRegistryService _registryService;
        private readonly IProcessService _processService;
        private readonly ISystemService _systemService;
        /// <summary>
        /// Queried in the constructor, on load, on each auto-update click and twice inside each
        /// toggle, so the service state, not a stored flag, decides the auto-update checkbox.
        /// </summary>
        private readonly IAutoUpdaterStateService _autoUpdaterStateService;
        private readonly IAppIsLatestVersionService _appIsLatestVersionService;
        private readonly INavigationService _windowNavigationService;
        private readonly ILogLevelManager _logLevelManager;
        private readonly IActionCreator _actionCreator;

        /// <summary>
        /// Raised only through RenderPropertyChange; no property setter in this class raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set in the constructor from the auto-updater state, and cleared again on load when that
        /// state is neither stopped nor running.
        /// </summary>
        private bool _autoUpdateOptionVisible;
        /// <summary>
        /// Property that controls visibility of the automatic updates option. <see cref="AutoUpdateOptionVisible"/>
        /// </summary>
        public bool AutoUpdateOptionVisible
        {
            get { return _autoUpdateOptionVisible; }
            private set { _autoUpdateOptionVisible = value; }
        }

        private bool _desktopSessionsPreferenceVisible;
        /// <summary>
        /// Property that controls visibility of the desktop sessions option. <see cref="DesktopSessionsPreferenceVisible"/>
        /// </summary>
        public bool DesktopSessionsPreferenceVisible
        {
            get { return _desktopSessionsPreferenceVisible; }
            private set { _desktopSessionsPreferenceVisible = value; }
        }

        private bool _errorReportingOptionVisible;
        public bool ErrorReportingOptionVisible
        {
            get
            {
                return _errorReportingOptionVisible;
            }
            private set
            {
                _errorReportingOptionVisible = value;
            }
        }

        /// <summary>
        /// The stopped and running states get the same enabled description; only the branch for any
        /// other state uses a different text.
        /// </summary>
        private string _autoUpdateDescription;
        /// <summary>
        /// Property that displays extra details when the auto update checkbox is disabled <see cref="AutoUpdateDescription"/>
        /// </summary>
        public string AutoUpdateDescription
        {
            get { return _autoUpdateDescription; }
            private set { _autoUpdateDescription = value; }
        }

        /// <summary>
        /// Has a public setter so the checkbox can write it; after a toggle it is overwritten with
        /// the service's actual running state.
        /// </summary>
        private bool _autoUpdateIsChecked;
        /// <summary>
        /// Property that controls whether the automatic updates option is enabled <see cref="AutoUpdateIsChecked"/>
        /// </summary>
        public bool AutoUpdateIsChecked
        {
            get { return _autoUpdateIsChecked; }
            set { _autoUpdateIsChecked = value; }
        }

        private bool _launchAtLoginIsChecked;
        /// <summary>
        /// Property that controls whether the launching the app at login option is enabled <see cref="LaunchAtLoginIsChecked"/>
        /// </summary>
        public bool LaunchAtLoginIsChecked
        {
            get { return _launchAtLoginIsChecked; }
            set { _launchAtLoginIsChecked = value; }
        }

        /// <summary>
        /// Inverse of the registry's disabled-by-user flag: true here means the user has not
        /// disabled desktop sessions.
        /// </summary>
        private bool _desktopSessionsIsChecked;
        /// <summary>
        /// Property that controls whether the desktop session option is enabled <see cref="DesktopSessionsIsChecked"/>
        /// </summary>
        public bool DesktopSessionsIsChecked
        {
            get { return _desktopSessionsIsChecked; }
            set { _desktopSessionsIsChecked = value; }
        }

        /// <summary>
        /// Defaults to true on load when no user preference is stored in the registry.
        /// </summary>
        private bool _errorReportingIsChecked;
        public bool ErrorReportingIsChecked
        {
            get
            {
                return _errorReportingIsChecked;
            }
            set
            {
                _errorReportingIsChecked = value;
            }
        }

        private bool _verboseLoggingIsChecked;
        /// <summary>
        /// Property that controls whether verbose logging is checked <see cref="VerboseLoggingIsChecked"/>
        /// </summary>
        public bool VerboseLoggingIsChecked
        {
            get
            {
                return _verboseLoggingIsChecked;
            }
            set
            {
                _verboseLoggingIsChecked = value;
            }
        }

        /// <summary>
        /// Starts true and is set on load to true only when the admin check reports false, so an
        /// admin-set value makes the checkbox unsettable.
        /// </summary>
        private bool _verboseLoggingIsSettable = true;
        /// <summary>
        /// Property that controls whether verbose logging is settable <see cref="VerboseLoggingIsSettable"/>
        /// </summary>
        public bool VerboseLoggingIsSettable
        {
            get
            {
                return _verboseLoggingIsSettable;
            }
            set
            {
                _verboseLoggingIsSettable = value;
            }
        }

        private string _appName;
        /// <summary>
        /// Property for the application name <see cref="AppName"/>
        /// </summary>
        public string AppName
        {
            get { return _appName; }
            private set { _appName = value; }
        }

        private string _appVersion;
        /// <summary>
        /// Property for the application version <see cref="AppVersion"/>
        /// </summary>
        public string AppVersion
        {
            get { return _appVersion; }
            private set { _appVersion = value; }
        }

        /// <summary>
        /// Both up-to-date flags stay false until the version check returns a definite answer, and
        /// at most one of them is then true.
        /// </summary>
        private bool _displayAppUpToDateMessage;
        public bool DisplayAppUpToDateMessage
        {
            get { return _displayAppUpToDateMessage; }
            private set { _displayAppUpToDateMessage = value; }
        }
        private bool _displayAppUpdateDownloadUri;
        public bool DisplayAppUpdateDownloadUri
        {
            get { return _displayAppUpdateDownloadUri; }
            private set { _displayAppUpdateDownloadUri = value; }
        }

        /// <summary>
        /// A new Uri is built from the constant on every read rather than cached.
        /// </summary>
        public Uri UpdateDownloadUri { get { return new Uri(Constants.UpdateDownloadUri); } }

        public Uri ReleaseNotesUri { get { return new Uri(Constants.ReleaseNotesUri); } }

        public Uri PrivacyPolicyUri { get { return new Uri(Constants.ValnovanPrivacyPolicyUri); } }

        public Uri DataPolicyUri { get { return new Uri(Constants.ValnovanDataPolicyUri); } }

        /// <summary>
        /// All services are stored before any is used; the visibility flags are then computed from
        /// the auto-updater state and the registry before InitializeComponent builds the XAML, and
        /// they are assigned without RenderPropertyChange.
        /// </summary>
        public Preferences(IStore<AppState> store,
                           IRegistryService registryService,
                           IProcessService processService,
                           ISystemService systemService,
                           INavigationService windowNavigationService,
                           ILogLevelManager logLevelManager,
                           IAutoUpdaterStateService autoUpdaterStateService,
                           IAppIsLatestVersionService appIsLatestVersionService,
                           IActionCreator actionCreator)
        {
            _store = store;
            _registryService = registryService;
            _processService = processService;
            _systemService = systemService;
            _windowNavigationService = windowNavigationService;
            _autoUpdaterStateService = autoUpdaterStateService;
            _appIsLatestVersionService = appIsLatestVersionService;
            _logLevelManager = logLevelManager;
            _actionCreator = actionCreator;

            // Example: ServiceNotFound hides the option; any other state leaves it visible here,
            // though SetElementDefaults hides it again for any state other than stopped or
            // running.
            AutoUpdaterState autoUpdaterState = _autoUpdaterStateService.GetAutoUpdaterState();
            AutoUpdateOptionVisible = autoUpdaterState != AutoUpdaterState.ServiceNotFound;

            // Automatically enable or disable all the pertinent options that are impacted by the defaults
            // Assumes defaults are already saved completely into the registry
            DesktopSessionsPreferenceVisible = ShouldDisplayDesktopSessionsPreference();

            SetErrorReportingOptionVisibility();

            InitializeComponent();
        }

        /// <summary>
        /// SetElementDefaults runs to completion before the version check is awaited, so the
        /// checkboxes are filled even if the check is slow or fails; the check catches its own
        /// exceptions.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SetElementDefaults();
            await InitializeAppUpToDateStatus();
        }

        /// <summary>
        /// Asks whether the store's application version is the latest and shows either the
        /// up-to-date message or the download link.
        /// </summary>
        private async Task InitializeAppUpToDateStatus()
        {
            bool? appIsLatestVersion;
            try
            {
                bool autoUpdatesDisabled = UpdateRegistryUtilities.GetAutoUpdatesServiceDisabled(_registryService);
                // When the auto-update service is disabled in the registry, the check is skipped
                // and both flags stay false, so neither the message nor the link appears.
                if (autoUpdatesDisabled)
                {
                    return;
                }

                appIsLatestVersion = await _appIsLatestVersionService.AppIsLatestVersion(_store.GetState().ApplicationVersion, CancellationToken.None);
            }
            catch (Exception ex)
            {
                // Any failure in the registry read or the version check is logged and leaves both
                // flags false.
                _logger.Error(Constants.MethodLogDescription, ex);
                return;
            }

            // A null answer means no decision, so nothing is shown. Example: true turns the
            // message on and the link off; false turns the message off and the link on.
            if (appIsLatestVersion != null)
            {
                DisplayAppUpToDateMessage = appIsLatestVersion.Value;
                RenderPropertyChange(Constants.DisplayAppUpToDateMessagePropertyName);

                DisplayAppUpdateDownloadUri = !appIsLatestVersion.Value;
                RenderPropertyChange(Constants.DisplayAppUpdateDownloadUriPropertyName);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only a running or stopped service is toggled; for any other state the click does nothing
        /// in this handler.
        /// </summary>
        private void autoUpdatesCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var state = _autoUpdaterStateService.GetAutoUpdaterState();

            switch (state)
            {
                case AutoUpdaterState.ServiceRunning:
                    ToggleAutoUpdatesSetting();
                    break;
                case AutoUpdaterState.ServiceStopped:
                    ToggleAutoUpdatesSetting();
                    break;
            }
        }

        /// <summary>
        /// Relies on LaunchAtLoginIsChecked already holding the clicked value when Click fires, so
        /// the launch-at-login setting follows the checkbox's new state.
        /// </summary>
        private void launchAtLoginCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ProcessUtilities.SetLaunchAtLogin(LaunchAtLoginIsChecked, _registryService, _processService);
        }

        /// <summary>
        /// Applies the new level to the running logger first, then persists it in the registry so
        /// later reads get the same value.
        /// </summary>
        private void verboseLoggingCheckBox_Click(object sender, RoutedEventArgs e)
        {
            _logger.Debug($"Setting verbose log value to: {VerboseLoggingIsChecked}");
            _logLevelManager.SetVerboseLogging(VerboseLoggingIsChecked);
            RegistryUtilities.SetVerboseLoggingEnabled(VerboseLoggingIsChecked, _registryService);
        }

        /// <summary>
        /// The error reporting preference goes through a store action rather than a direct registry
        /// write.
        /// </summary>
        private async void errorReportingCheckBox_Click(object sender, RoutedEventArgs e)
        {
            _logger.Debug($"Setting error reporting option to: {ErrorReportingIsChecked}");
            await _store.Dispatch(_actionCreator.SetErrorReportingUserPreference(ErrorReportingIsChecked));
        }

        /// <summary>
        /// The registry holds a disabled flag, so the checkbox value is negated: checking the box
        /// writes disabled as false.
        /// </summary>
        private void desktopSessionsEnabledCheckBox_Click(object sender, RoutedEventArgs e)
        {
            RegistryUtilities.SetDesktopSessionsDisabledByUser(!DesktopSessionsIsChecked, _registryService);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            _windowNavigationService.NavigateToPreviousPage(null);
        }

        /// <summary>
        /// Handler for the hyperlink request navigate event, simply need to open the uri
        /// associated with the hyperlink.
        /// </summary>
        /// <param name="sender">The hyperlink that was clicked</param>
        /// <param name="e"></param>
        private void HyperlinkClick(object sender, RequestNavigateEventArgs e)
        {
            // Marking the event handled keeps the hosting navigation from also going to the link,
            // so it is opened once, through the process service.
            OpenHyperlinkUri(e.Uri);
            e.Handled = true;
        }

        /// <summary>
        /// Handles keydown events for Hyperlinks, supporting both Enter and Space, that by default only support (Enter).
        /// This method assumes that by default the Enter key will cause the RequestNavigate event handler of
        /// the hyperlink to be called, so Space has been chosen to accomplish the opposite.
        /// </summary>
        /// <param name="sender">The hyperlink receiving the key event</param>
        /// <param name="e">Provides event data</param>
        private void Hyperlink_KeyDown(object sender, KeyEventArgs e)
        {
            Hyperlink hyperlink;
            // A sender that is not a Hyperlink is only logged, and no key is handled.
            if ((hyperlink = sender as Hyperlink) == null)
            {
                _logger.Error(sender?.GetType().Name + Constants.LogHyperlinkNotCallingWithInvalidClass);
            }
            else if (e.Key == Key.Space)
            {
                // Enter is left unhandled so the Hyperlink raises RequestNavigate, which reaches
                // HyperlinkClick; handling Space stops the key from going further.
                OpenHyperlinkUri(hyperlink.NavigateUri);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Checks error reporting preference setting in the registry. Sets the visibility
        /// of the error reporting preference control accordingly.
        /// </summary>
        private void SetErrorReportingOptionVisibility()
        {
            // If the error reporting preference is set, then make sure the option isn't visible
            bool? errorReportingEnabledRegistrySetting =
                RegistryUtilities.GetIsErrorReportingEnabledMachinePreference(_registryService);

            // Visible only when no machine-wide preference exists: null shows the option, while
            // true or false hides it.
            ErrorReportingOptionVisible = errorReportingEnabledRegistrySetting == null;
        }

        /// <summary>
        /// Tell ux they should rerender this item.
        /// </summary>
        private void RenderPropertyChange(string propertyName)
        {
            // Passing the property name lets bindings re-read just that property; with no
            // subscribers nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Loads every checkbox and label from the store, registry and auto-updater state,
        /// notifying each property as it is set; an exception stops the remaining steps and is
        /// logged and reported.
        /// </summary>
        private void SetElementDefaults()
        {
            try
            {
                AppState state = _store.GetState();

                string beta = LocalizationResources.Preferences_Beta;
                string versionLabel = LocalizationResources.Preferences_VersionLabel;
                // Example: a version of 1.2.3 gives the version label, a colon, 1.2.3 and the beta
                // suffix, in that order.
                AppVersion = $"{versionLabel}: {state.ApplicationVersion} {beta}";
                RenderPropertyChange(Constants.AppVersionPropertyName);

                LaunchAtLoginIsChecked = ProcessUtilities.GetLaunchAtLogin(_registryService, _processService);
                RenderPropertyChange(Constants.LaunchAtLoginIsCheckedPropertyName);

                VerboseLoggingIsChecked = RegistryUtilities.GetVerboseLoggingEnabled(_registryService);
                RenderPropertyChange(Constants.VerboseLoggingIsCheckedPropertyName);

                VerboseLoggingIsSettable = RegistryUtilities.IsVerboseLoggingSetByAdmin(_registryService) == false;
                RenderPropertyChange(nameof(VerboseLoggingIsSettable));

                DesktopSessionsIsChecked =
                    RegistryUtilities.GetDesktopSessionsDisabledByUser(_registryService) == false;
                RenderPropertyChange(Constants.DesktopSessionsEnabledPropertyName);

                bool? isErrorReportingEnabled = RegistryUtilities.GetIsErrorReportingEnabledUserPreference(_registryService);
                // A missing user preference (null) counts as enabled.
                ErrorReportingIsChecked = isErrorReportingEnabled ?? true;
                RenderPropertyChange(Constants.ErrorReportingIsCheckedPropertyName);

                AutoUpdaterState autoUpdaterState = _autoUpdaterStateService.GetAutoUpdaterState();

                // The auto-updater state is read again rather than reused from the constructor, so
                // it reflects any change since then.
                switch (autoUpdaterState)
                {
                    case AutoUpdaterState.ServiceStopped:
                        AutoUpdateIsChecked = false;
                        RenderPropertyChange(Constants.AutoUpdateIsCheckedPropertyName);

                        AutoUpdateDescription = LocalizationResources.Preferences_AutoUpdatesEnabledDescription;
                        RenderPropertyChange(Constants.AutoUpdateDescriptionPropertyName);
                        break;
                    case AutoUpdaterState.ServiceRunning:
                        AutoUpdateIsChecked = true;
                        RenderPropertyChange(Constants.AutoUpdateIsCheckedPropertyName);

                        AutoUpdateDescription = LocalizationResources.Preferences_AutoUpdatesEnabledDescription;
                        RenderPropertyChange(Constants.AutoUpdateDescriptionPropertyName);
                        break;
                    // Any state other than stopped or running hides the option, even if the
                    // constructor showed it.
                    default:
                        AutoUpdateOptionVisible = false;
                        RenderPropertyChange(Constants.AutoUpdateOptionVisiblePropertyName);

                        AutoUpdateDescription = LocalizationResources.Preferences_AutoUpdatesServiceMissingDescription;
                        RenderPropertyChange(Constants.AutoUpdateDescriptionPropertyName);
                        break;
                }

                // Need to do this last so the proper verbose log value is read from the registry if we set it
                RegistryUtilities.SetVerboseLoggingEnabled(VerboseLoggingIsChecked, _registryService);
            }
            catch (Exception e)
            {
                _logger.ErrorAndReport(Constants.MethodLogDescription, e);
            }
        }

        private bool ShouldDisplayDesktopSessionsPreference() {
            // Display Desktop Sessions preference if the preference is visible in the registry
            // and it is not disabled by an admin
            return RegistryUtilities.GetDesktopSessionsPreferenceVisible(_registryService)
                   && !RegistryUtilities.GetDesktopSessionsDisabledByAdmin(_registryService);
        }

        /// <summary>
        /// Flips the auto-update service: a running service is disabled and marked as disabled by
        /// the user, and any other state is enabled with the disabled-by value set to
        /// not-applicable.
        /// </summary>
        private void ToggleAutoUpdatesSetting()
        {
            bool autoUpdatesEnabled = _autoUpdaterStateService.GetAutoUpdaterState() == AutoUpdaterState.ServiceRunning;

            string disabledBy = autoUpdatesEnabled ? Constants.DisabledByUser : Constants.NotApplicable;
            // Builds one registry-value command keyed by the disabled-by name and the user start
            // version, carrying the chosen value.
            string registryCommand = UpdateRegistryUtilities.GetSetRegistryValueCommand(Constants.DisabledBy, Constants.UserStartVersion, disabledBy);

            String serviceCommand = autoUpdatesEnabled
                ? _systemService.GetDisableServiceCommand(Constants.AutoUpdatesServiceName)
                : _systemService.GetEnableServiceCommand(Constants.AutoUpdatesServiceName);

            try
            {
                // Both commands go to a single elevated helper run as one argument string: the
                // set-registry switch and command, then the enable/disable switch and service
                // command, so one elevation covers both changes.
                _processService.RunCommandWithAdminElevation(
                    Constants.AutoUpdatesHelperName,
                    Constants.SetRegistryValueSwitch + registryCommand + Constants.EnableDisableSwitch + serviceCommand);
            }
            catch (Exception ex)
            {
                // A failure is logged with its message, and the checkbox is still refreshed below.
                _logger.Error(Constants.AutoUpdateReenableErrorMessage + ex.Message, ex);
            }

            // The checkbox is re-read from the service rather than trusted from the click, so it
            // matches whatever state the helper actually left.
            AutoUpdateIsChecked = _autoUpdaterStateService.GetAutoUpdaterState() == AutoUpdaterState.ServiceRunning;
            RenderPropertyChange(Constants.AutoUpdateIsCheckedPropertyName);
        }

        private void OpenHyperlinkUri(Uri uri)
        {
            // AbsoluteUri is only valid on an absolute Uri; the full string is handed to the
            // process service to open.
            _processService.OpenWebpageUsingUrl(uri.AbsoluteUri);
        }
    }
}
