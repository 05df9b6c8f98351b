using System;
using System.Management;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Win32;
using LanteLor.Themes;
using ObmeLia.Logging;
using ObmeLia.Monitoring;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace LanteLor.Monitoring
{
    /// <summary>
    /// ContinuousMonitor that tracks the Windows user's current light theme preference (which is system-wide and not per-app).
    /// </summary>
    public class AppThemeContinuousMonitor : IContinuousMonitor, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger<AppThemeContinuousMonitor>();
        private const string AppsUseLightThemeRegSubKeyPath = @"Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize";
        private const string AppsUseLightThemeRegValueName = "AppsUseLightTheme";
        private readonly IManagementEventWatcherFactory _eventWatcherFactory;
        private readonly IRegistryService _registryService;
        private IManagementEventWatcher _managementEventWatcher;
        private bool _started;
        private ThemeType _currentTheme;

        public ThemeType CurrentTheme
        {
            get => _currentTheme;
            private set => _currentTheme = value;
        }

        public AppThemeContinuousMonitor(IManagementEventWatcherFactory eventWatcherFactory, IRegistryService registryService)
        {
            _eventWatcherFactory = eventWatcherFactory;
            _registryService = registryService;
            _started = false;
        }

        /// <summary>
        /// Registers a WMI event watcher to detect changes to the user systray theme.
        /// </summary>
        public Task Start()
        {
            if (_started)
            {
                return Task.CompletedTask;
            }

            Log.Info("AppThemeContinuousMonitor is starting.");
            _started = true;

            try
            {
                UpdateCurrentTheme();
                RegisterForThemeUpdates();
                Log.Info("AppThemeContinousMonitor started");
            }
            catch(Exception ex)
            {
                Log.Error("AppThemeContinuousMonitor failed to start.", ex);
            }

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            Log.Info("AppThemeContinuousMonitor is disposing");
            UnregisterForThemeUpdates();
            Log.Info("AppThemeContinuousMonitor is disposed");
        }

        /// <summary>
        /// Registers for Windows WMI event telling us if the system light theme personalization registry entry was modified.
        /// </summary>
        private void RegisterForThemeUpdates()
        {
            string currentUserSID = WindowsIdentity.GetCurrent().User.Value;
            string query = $"SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_USERS' AND KeyPath = '{currentUserSID}\\\\Software\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\Themes\\\\Personalize'";
            _managementEventWatcher = _eventWatcherFactory.GetWatcher(new WqlEventQuery(query), ThemeChangeEventHandler);
            _managementEventWatcher.Start();
        }

        /// <summary>
        /// Stops and disposes the watcher bound to AppsUseLightTheme updates
        /// </summary>
        private void UnregisterForThemeUpdates()
        {
            _managementEventWatcher?.Stop();
            _managementEventWatcher?.Dispose();
        }

        /// <summary>
        /// Updates the current theme based on if AppsUseLightTheme is set in the Windows registry for the current user.
        /// Note that this information isn't per-app, but for all apps run by the currently active user.
        /// </summary>
        private void UpdateCurrentTheme()
        {
            var appsUseLightTheme = _registryService.RetrieveSubKeyRegistryValue(RegistryHive.CurrentUser, RegistryView.Registry64, AppsUseLightThemeRegSubKeyPath, AppsUseLightThemeRegValueName);

            switch (appsUseLightTheme)
            {
                case null:
                case "1":
                    CurrentTheme = ThemeType.Light;
                    break;

                default:
                    CurrentTheme = ThemeType.Dark;
                    break;
            }

            Log.Debug($"Current system light theme: {CurrentTheme}");
        }

        /// <summary>
        /// Handler for Windows systray theme events. Updates the current theme.
        /// </summary>
        private void ThemeChangeEventHandler(object sender, EventArrivedEventArgs e)
        {
            UpdateCurrentTheme();
        }
    }
}
