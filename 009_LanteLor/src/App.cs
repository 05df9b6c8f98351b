using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using ObmeLia;
using ObmeLia.Communication;
using ObmeLia.Logging;
using Microsoft.Shell;
using ObmeLia.Utilities;
using ObmeLia.Update;
using LanteLor.Properties;
using Exception = System.Exception;
using Microsoft.Win32;
using ObmeLia.Enums;
using LanteLor.Models;
using System.Windows.Controls;
using LanteLor.Pages;
using LanteLor.Pages.DesktopAuthenticator;
using LanteLor.Pages.DesktopAuthenticator.Enums;
using Redux;
using ObmeLia.Command;
using ObmeLia.DesktopAuthenticator.Models;

namespace LanteLor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application, ISingleInstanceApp, IUriHandler
    {
        private async Task HandleEnrollAuthenticatorCommand(EnrollAuthenticatorCommand enrollAuthCommand)
        {
            if (enrollAuthCommand.BiometricsRequired)
            {
                if (await DesktopAuthenticatorService.IsWindowsHelloAvailable())
                {
                    var page = new ConfirmAccount(Store, windowStateUpdater, ActionCreator);
                    ShowPageAndBringToFront(page);
                }
                else
                {
                    var page = new ConfirmWindowsHello(Store, windowStateUpdater, ActionCreator, ConfirmWindowsHelloMode.EnrollmentSetupRequired, DesktopAuthenticatorService);
                    ShowPageAndBringToFront(page);
                }
            }
            else
            {
                var page = new ConfirmAccount(Store, windowStateUpdater, ActionCreator);
                ShowPageAndBringToFront(page);
            }
        }

        private async Task HandleMfaCompletedCommand(MfaCompletedCommand mfaCompletedCommand)
        {
            if (mfaCompletedCommand.Response == MfaResponse.Approve)
            {
                var page = new MfaConfirmation(Store, ActionCreator, windowStateUpdater, MfaResponse.Approve);
                windowStateUpdater.SetNavigation(page);
                await Task.Delay(TimeSpan.FromSeconds(1));
                ProcessNextAuthenticatorCommand();
            }
            else
            {
                var page = new MfaConfirmation(Store, ActionCreator, windowStateUpdater, MfaResponse.Deny);
                windowStateUpdater.SetNavigation(page);
                await Task.Delay(TimeSpan.FromSeconds(1));
                ProcessNextAuthenticatorCommand();
            }
        }
        private async Task CheckForUpdates()
        {
            using (var timer = new CodeTimer(logger, this.MetricReporter, MetricKeys.OnlineUpdatesCheck))
            {
                await this.UpdateService.CheckForUpdates(true);
            }
        }

        /// <summary>
        /// Commands handed in by the action creator and the local HTTP handlers take the same
        /// route as launch links: health reports run off the UI thread, every other command on it.
        /// </summary>
        public async Task<bool> HandleCommand(ICommand command)
        {
            try
            {
                if (command is HealthReportCommand)
                {
                    _ = Task.Run(() => ProcessCommand(command));
                }
                else
                {
                    await Dispatcher.Invoke(() => ProcessCommand(command));
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("exception encountered while handling command " + command?.Type, ex);
                return false;
            }
        }

        /// <summary>
        /// Shows the window on the page and raises it above the others. Clearing the back stack
        /// keeps Back from leading to the page the command interrupted.
        /// </summary>
        private void ShowPageAndBringToFront(Page page, bool clearBackStack = false)
        {
            windowStateUpdater.ShowWindow();
            if (clearBackStack)
            {
                windowStateUpdater.SetNavigationAndClearBackStack(page);
            }
            else
            {
                windowStateUpdater.SetNavigation(page);
            }
            windowStateUpdater.BringWindowToFront();
        }

        private Page GetDefaultPage()
        {
            return new HealthCheck(Store, ActionCreator, RegistryService, windowStateUpdater, ProcessService);
        }

        /// <summary>
        /// Runs on the online updates timer: the OS update check, then the endpoint health
        /// service availability that the communication error banner shows.
        /// </summary>
        private async Task UpdateAvailableAppAndHealthCheckAvailabilityStatus()
        {
            try
            {
                await CheckForUpdates();
            }
            catch (Exception ex)
            {
                logger.Error("online updates check failed", ex);
            }
            await Store.Dispatch(((State.ActionCreator)ActionCreator).CheckAvailability);
        }

        /// <summary>
        /// Earlier versions kept their preferences in the per-user settings file; they are read
        /// from the registry now, so the old file is removed.
        /// </summary>
        private void CleanUpDeprecatedUserSettings()
        {
            try
            {
                var settingsPath = System.Configuration.ConfigurationManager
                    .OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                if (System.IO.File.Exists(settingsPath))
                {
                    System.IO.File.Delete(settingsPath);
                }
            }
            catch (Exception ex)
            {
                logger.Warn("Could not remove the deprecated user settings", ex);
            }
        }
    }
}
