using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using ObmeLia;
using ObmeLia.Adapter;
using ObmeLia.Communication;
using ObmeLia.Logging;
using Microsoft.Shell;
using ObmeLia.Security;
using LanteLor.Adapters;
using ObmeLia.Utilities;
using ObmeLia.Update;
using LanteLor.Properties;
using Exception = System.Exception;
using LanteLor.actions;
using LanteLor.reducers;
using Microsoft.Win32;
using ObmeLia.Enums;
using LanteLor.Anonlytics;
using LanteLor.Actions;
using LanteLor.Middleware;
using LanteLor.Models;
using LanteLor.Mvvm.Models;
using ObmeLia.PolicyCompliance;
using System.Windows.Controls;
using ObmeLia.ApplicationData;
using LanteLor.HealthReport;
using LanteLor.Pages;
using LanteLor.Pages.MacPrerequisites;
using LanteLor.Pages.MacUnlockWarning;
using LanteLor.Pages.DesktopAuthenticator;
using LanteLor.Pages.DesktopAuthenticator.Enums;
using LanteLor.Pages.RemediationHealthReport;
using LanteLor.Pages.Accessibility;
using ObmeLia.Requests;
using LanteLor.Pages.WindowsReportedDevices;
using IRpcHandler = ObmeLia.Communication.IRpcHandler;
using ObmeLia.DeviceHealth;
using ObmeLia.Services;
using Redux;
using LanteLor.reducers.ExtendedLockout;
using LanteLor.Mfa;
using ObmeLia.Command;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.DesktopAuthenticator.DTO.Request;
using ObmeLia.DesktopAuthenticator.Models.Auth;
using LanteLor.Pages.DeviceBlocked;
using LanteLor.middleware;
using LanteLor.reducers.DeviceState;
using LanteLor.reducers.General;
using ObmeLia.Telemetry;
using LanteLor.Pages.Preferences;
using LanteLor.Adapters.RestClients.Events;

namespace LanteLor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application, ISingleInstanceApp, IUriHandler
    {
        private async void RunCommandAsync<T>(T command, Action<Exception> handler = null)
        {
            try
            {
                try
                {
                    await CommandDispatcher.ProcessCommand(command);
                }
                catch (Exception e)
                {
                    logger.ErrorAndReport(ClientString.FailedToProcessCommand + command.GetType().Name, e);
                }
            }
            catch (Exception true_e)
            {
                logger.ErrorAndReport(ClientString.FailedToSendCommand, true_e);
            }
        }
        private async Task ShowLoginPageOrProcessNextCommand(EnrollAuthenticatorCommand enrollAuthCommand)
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

        private async Task ShowMfaPromptOrProcessNextCommand(MfaCompletedCommand mfaCompletedCommand)
        {
            if (mfaCompletedCommand.Response == MfaResponse.Successful)
            {
                var page = new MfaConfirmation(Store, ActionCreator, windowStateUpdater, MfaResponse.Successful);
                windowStateUpdater.SetNavigation(page);
                await Task.Delay(TimeSpan.FromSeconds(1));
                ProcessNextAuthenticatorCommand();
            }
            else
            {
                var page = new MfaConfirmation(Store, ActionCreator, windowStateUpdater, MfaResponse.Canceled);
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

        private async Task PerformMfaCommand(PerformMfaCommand performMfaCommand)
        {
            Queue<string> channels = new Queue<string>();
            channels.Enqueue(PersistanceKeys.SSOAuthenticators);

            var page = new Mfa.MfaPromptWindow(Environment.UserName, true, channels);
           page.Show();
        }


        private async Task Logout(DesktopSessionsLogoutType logoutType)
        {
            await SessionLogoutService.Logout(logoutType);
        }
    }
}
