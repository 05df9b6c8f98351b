/*
 * Decides which page answers a perform-MFA command. When additional keypair enrollment is needed,
 * it checks whether Windows Hello is available and may show a confirmation page or a
 * setup-required page in place of the standard MFA request page. Each branch passes exactly one
 * page to ShowPageAndBringToFront and then ends.
 */
using ObmeLia.Logging;
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using LanteLor.Pages;
using LanteLor.Pages.DesktopAuthenticator;
using LanteLor.Pages.DesktopAuthenticator.Enums;
using LanteLor.State;
using ObmeLia.Command;
using ObmeLia.Communication;
using ObmeLia.Enums;
using ObmeLia.Health;
using ObmeLia.SessionBridge.Services;
using ObmeLia.Utilities.Models;
using ObmeLia.Utilities.Services;
using ObmeLia.Web;
using Microsoft.Shell;
using Polly;
using Redux;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.Web.Services;
using Task = System.Threading.Tasks.Task;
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
                    // When Windows Hello is available but enrollment is silent, no confirmation
                    // page is shown and control falls through to the standard MFA request below.
                    if (!performMfaCommand.MfaData.IsSilentEnroll)
                    {
                        var confirmPage = new ConfirmWindowsHello(Store, windowStateUpdater, ActionCreator, ConfirmWindowsHelloMode.Mfa, DesktopAuthenticatorService);
                        ShowPageAndBringToFront(confirmPage, false);
                        return;
                    }
                }
                else
                {
                    // Without Windows Hello, the standard MFA request is skipped entirely in
                    // favour of the setup-required mode.
                    var setupPage = new ConfirmWindowsHello(Store, windowStateUpdater, ActionCreator, ConfirmWindowsHelloMode.MfaSetupRequired, DesktopAuthenticatorService);
                    ShowPageAndBringToFront(setupPage, false);
                    return;
                }
            }

            // Reached when no extra enrollment is needed, or when it is needed, Windows Hello is
            // available and enrollment is silent.
            var mfaRequest = new MfaRequest(Store, windowStateUpdater, ActionCreator);
            ShowPageAndBringToFront(mfaRequest, false);
        }
    }
}
