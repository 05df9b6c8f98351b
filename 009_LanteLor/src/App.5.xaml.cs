using ObmeLia.Logging;
using ObmeLia.Telemetry;
using ObmeLia.Telemetry.Events;
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using LanteLor.Extensions;
using LanteLor.Pages;
using LanteLor.Pages.DesktopAuthenticator;
using LanteLor.Pages.DesktopAuthenticator.Actions;
using LanteLor.Pages.DesktopAuthenticator.Constants;
using LanteLor.Pages.DesktopAuthenticator.Enums;
using LanteLor.Services;
using LanteLor.State;
using LanteLor.State.Reducers;
using ObmeLia.Command;
using ObmeLia.Command.Enums;
using ObmeLia.Communication;
using ObmeLia.Enums;
using ObmeLia.Health;
using ObmeLia.Integrator;
using ObmeLia.Integrator.Constants;
using ObmeLia.Power;
using ObmeLia.Power.Processor;
using ObmeLia.SessionBridge.Services;
using ObmeLia.Tamper;
using ObmeLia.Tpm;
using ObmeLia.Utilities.Constants;
using ObmeLia.Utilities.Helpers.Extensions;
using ObmeLia.Utilities.Is;
using ObmeLia.Utilities.Models;
using ObmeLia.Utilities.Providers;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Web;
using ObmeLia.VersionCheck;
using ObmeLia.Web;
using Microsoft.Shell;
using Polly;
using Redux;
using LanteLor.Entities;
using ObmeLia.Utilities.Exceptions;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.Utilities.WindowsPasswordManagement;
using ObmeLia.VersionCheck.Constants;
using LanteLor.Services.AgentInfo;
using LanteLor.Services.ApiCertificateValidatorServices;
using LanteLor.SettingsStorage;
using LanteLor.State.Services;
using ObmeLia.Services.UrlValidator;
using ObmeLia.UpdaterService.Services;
using ObmeLia.Utilities.Services.Assets;
using ObmeLia.Utilities.Services.Assets.Constants;
using ObmeLia.Web.AccessToken;
using ObmeLia.Web.Services;
using PageHelper = LanteLor.Pages.DesktopAuthenticator.Helpers.PageHelper;
using Task = System.Threading.Tasks.Task;
using IValnovanClient = ObmeLia.Web.IValnovanClient;
using IFile = ObmeLia.Utilities.Storage.IFile;
using LanteLor.SettingsStorage.Constants;
using System.Windows.Media.Animation;
using File = System.IO.File;
using Path = System.IO.Path;
using Win32 = Microsoft.Win32;

namespace LanteLor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp, IUriHandler
    {
        private async Task HandlePerformMfaCommand(PerformMfaCommand performMfaCommand)
        {
            if (performMfaCommand.MfaData.NeedsAdditionalKeypairEnrollment)
            {
                if (await DesktopAuthenticatorService.IsWindowsHelloAvailable())
                {
                    if (!performMfaCommand.MfaData.IsSilentEnroll)
                    {
                        var confirmPage = new ConfirmWindowsHello(Store, windowStateUpdater, ActionCreator, ConfirmWindowsHelloMode.Mfa, DesktopAuthenticatorService);
                        ShowPageAndBringToFront(confirmPage, false);
                        return;
                    }
                }
                else
                {
                    var setupPage = new ConfirmWindowsHello(Store, windowStateUpdater, ActionCreator, ConfirmWindowsHelloMode.MfaSetupRequired, DesktopAuthenticatorService);
                    ShowPageAndBringToFront(setupPage, false);
                    return;
                }
            }

            var mfaRequest = new MfaRequest(Store, windowStateUpdater, ActionCreator);
            ShowPageAndBringToFront(mfaRequest, false);
        }

        private async Task RunAbbreviatedHealthCheck()
        {
            logger.Info("Running abbreviated health check");

            IHealthInformationService healthInformationService = new HealthInformationService(
                Assembly.GetExecutingAssembly(),
                (ObmeLia.Update.IUpdateService)null,
                SecurityAgentService,
                RegistryService,
                EncryptionStateService,
                FileService,
                SystemService,
                (IPackageService)null,
                PasswordService,
                (IUserService)null,
                (ICalriLiaHealthReporter)null,
                TpmConnector,
                (IAuthenticodeCertificateService)null,
                FirewallManager);

            IDeviceHealthReporter reporter = new DeviceHealthReporter(
                healthInformationService,
                (IBaseHTTPClient)null,
                (ISerializeService)null,
                (IConfigurationService)null,
                (IRpcClientService)null,
                (ISessionLogoutStorageService)null,
                (IRdpVirtualChannelService)null,
                (IRdpVirtualChannelManager)null,
                ResiliencePipelineProvider,
                (IMetricReporter)null);

            IHealthCheckData healthCheckData = await reporter.PerformAbbreviatedHealthCheck();
            Console.WriteLine(healthCheckData.GetNonIdentifyingHealthCheckData());
        }
    }
}
