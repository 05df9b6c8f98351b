/*
 * Backs the preferences page: on each load it fills the app name, version, build date and the
 * launch-at-login, verbose-logging and auto-update controls from the store and services, and each
 * checkbox click writes its setting back. The auto-updater state is not cached; it is asked for
 * again on every read, so the page follows the state as reported at that moment. Turning auto
 * updates on or off runs one elevated cmd.exe that sets a registry value and enables or disables
 * the updater service. The page then reads the state again, so the checkbox and its description
 * show what the service reports rather than what was clicked.
 */
using LanteLor.Properties;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using Redux;
using LanteLor.State;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using LanteLor.Resources;
using ObmeLia.Enums;
using Microsoft.Win32;
using NLog.Layouts;
using Common.Logging;
using LanteLor.Models;

namespace LanteLor.Pages
{
    /// <summary>
    /// PreferencesV2.xaml
    /// </summary>
    public partial class PreferencesV2 : Page
    {
        #region Constructor

        private static ILog logger = LogManager.GetLogger<Preferences>();

        private readonly IStore<AppState> store;
        private readonly IRegistryService registryService;
        private readonly IProcessService processService;
        private readonly IFileService fileService;
        private readonly ISystemService systemService;
        /// <summary>
        /// Built in the constructor from the system service rather than injected; every read of the
        /// updater state on this page goes through it.
        /// </summary>
        private readonly IAutoUpdaterStateService autoUpdaterService;
        /// <summary>
        /// Fixed at construction: false only when the updater state is NoService.
        /// </summary>
        public bool AutoUpdateOptionVisible { get; internal set; }

        public PreferencesV2(IStore<AppState> store,
            IRegistryService registryService,
            IProcessService processService,
            IFileService fileService, 
            ISystemService systemService)
        {
            this.store = store;
            this.registryService = registryService;
            this.processService = processService;
            this.fileService = fileService;
            this.systemService = systemService;
            // The state is read before InitializeComponent, so AutoUpdateOptionVisible already
            // holds its value when the page's XAML is loaded.
            autoUpdaterService = new AutoUpdaterStateService(this.systemService);
            var updaterState = autoUpdaterService.GetAutoUpdaterState();
            this.AutoUpdateOptionVisible = updaterState != AutoUpdaterState.NoService;
            this.InitializeComponent();
        }

        #endregion Constructor

        #region Control Events / Properties

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every load, so coming back to the page reads each setting again.
            this.SetElementDefaults();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void autoUpdatesCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var updaterState = autoUpdaterService.GetAutoUpdaterState();
            // In any other state, such as NoService, a click changes nothing; SetElementDefaults
            // also disables the checkbox in that case.
            if (updaterState == AutoUpdaterState.Enabled || updaterState == AutoUpdaterState.Disabled)
            {
                // The description follows the new check state at once; ToggleAutoUpdatesSetting
                // then sets both the description and the checkbox from the state read after the
                // command.
                ToggleAutoUpdatesDescription(this.autoUpdatesCheckBox.IsChecked == true);
                ToggleAutoUpdatesSetting();
            }
        }

        private void launchAtLoginCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ProcessUtilities.SetLaunchAtLogin(launchAtLoginCheckBox.IsChecked == true, this.registryService, this.processService);
        }

        private void verboseLoggingCheckBox_Click(object sender, RoutedEventArgs e)
        {
            logger.Debug(string.Format("Toggled verbose logging: {0}", verboseLoggingCheckBox.IsChecked == true));
            var isVerboseLoggingEnabled = verboseLoggingCheckBox.IsChecked == true;
            // The choice is kept in three places: user settings, which Save persists, the live
            // NLog level, and the registry.
            Settings.Default.VerboseLogging = isVerboseLoggingEnabled;
            Settings.Default.Save();
            NLogLogLevel.SetVerboseLogging(isVerboseLoggingEnabled);
            RegistryUtilities.SetVerboseLoggingEnabled(isVerboseLoggingEnabled, this.registryService);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void HyperlinkClick(object sender, RequestNavigateEventArgs e)
        {
            this.processService.OpenWebpageUsingUrl(e.Uri.AbsoluteUri);
            // Marking the event handled stops the page's own frame from navigating; the link opens
            // through the process service instead.
            e.Handled = true;
        }

        private void SetElementDefaults()
        {
            // Any exception is logged and swallowed, so controls set before the failure keep their
            // values and later ones keep their XAML defaults.
            try
            {
                var state = this.store.GetState();

                string appName = $"{state.ApplicationName} (Beta)";
                this.appName.Text = appName;
                this.appName.SetValue(
                    TextBlock.FontWeightProperty, // dependency property
                    FontWeights.Bold); // new value
                // A null version or date shows as empty text.
                this.version.Text = state.ApplicationVersion ?? "";
                this.updatedDate.Text = this.fileService.GetAssemblyUpdatedDate(Assembly.GetExecutingAssembly()) ?? "";
                this.launchAtLoginCheckBox.IsChecked = ProcessUtilities.GetLaunchAtLogin(this.registryService, this.processService);
                this.verboseLoggingCheckBox.IsChecked = NLogLogLevel.VerboseLogging;

                // Enabled maps to checked, Disabled to unchecked, and any other state disables the
                // checkbox and shows the missing-service text.
                var updaterState = autoUpdaterService.GetAutoUpdaterState();
                if (updaterState == AutoUpdaterState.Enabled)
                {
                    this.autoUpdatesCheckBox.IsChecked = true;
                    ToggleAutoUpdatesDescription(this.autoUpdatesCheckBox.IsChecked == true);
                }
                else if (updaterState == AutoUpdaterState.Disabled)
                {
                    this.autoUpdatesCheckBox.IsChecked = false;
                    ToggleAutoUpdatesDescription(this.autoUpdatesCheckBox.IsChecked == true);
                }
                else
                {
                    this.autoUpdatesCheckBox.IsEnabled = false;
                    this.autoUpdatesDescription.Text = LocalizationResources.Preferences_AutoUpdatesServiceMissingDescription;
                }

                // Writes the current NLog verbose level to the registry on every load, so the
                // registry matches it even if it was never toggled here.
                RegistryUtilities.SetVerboseLoggingEnabled(verboseLoggingCheckBox.IsChecked == true, this.registryService);

                // Link targets are set here; HyperlinkClick opens them.
                this.releaseNotesLink.NavigateUri = new Uri("https://docs.vendor.example/device-health-notes#windows-public-beta-releases");
                this.privacyLink.NavigateUri = new Uri("https://www.vendor.example/legal/privacy-full.html");
                this.dataFaqLink.NavigateUri = new Uri("https://help.vendor.example/s/article/5566");
            }
            catch (Exception e)
            {
                logger.Error("Error initializing preferences page", e);
            }
        }
        
        private void ToggleAutoUpdatesDescription(bool selected)
        {
            // true picks the enabled text, false the disabled text.
            autoUpdatesDescription.Text = !selected
                ? autoUpdatesDescription.Text = LocalizationResources.Preferences_AutoUpdatesDisabledDescription
                : LocalizationResources.Preferences_AutoUpdatesEnabledDescription;
        }

        private void ToggleAutoUpdatesSetting()
        {
            // True only when the service is Enabled right now; the command asks for the opposite.
            // For example, Enabled gives "0" and a disable command, while Disabled gives "1" and
            // an enable command.
            var updaterState = this.autoUpdaterService.GetAutoUpdaterState() == AutoUpdaterState.Enabled;
            var enableValue = !updaterState ? "1" : "0";
            var updateAutoUpdaterRegistryCommand = UpdateRegistryUtilities.GetSetRegistryValueCommand(
                "HKLM\\SOFTWARE\\Valnovan\\LanteLor\\AutoUpdater",
                "ShouldAutomaticallyUpdate",
                enableValue);
            var updateAutoUpdaterServiceCommand = updaterState
                ? this.systemService.GetDisableServiceCommand("LanteLorUpdateService")
                : this.systemService.GetEnableServiceCommand("LanteLorUpdateService");
            try
            {
                // Both steps run in one elevated shell joined by &&, so the service command runs
                // only if the registry command succeeds.
                this.processService.RunCommandWithAdminElevation(
                    "cmd.exe",
                    "/c " + updateAutoUpdaterRegistryCommand + " && " + updateAutoUpdaterServiceCommand);
            }
            catch (Exception ex)
            {
                // A failure is logged and not rethrown; the state is still read again below.
                logger.Error("Failed to toggle the automatic updates setting. Message: " + ex.Message, ex);
            }

            // The state is read again rather than taken from the click, so if the change did not
            // take effect the checkbox returns to the state that was reported.
            updaterState = this.autoUpdaterService.GetAutoUpdaterState() == AutoUpdaterState.Enabled;
            ToggleAutoUpdatesDescription(updaterState);
            autoUpdatesCheckBox.IsChecked = updaterState;
        }

        #endregion Control Events / Properties
    }
}
