using LanteLor.Apps;
using LanteLor.Apps.ValnovanUniversalPromptApp;
using LanteLor.Debug;
using LanteLor.Framework;
using LanteLor.Integration.AgentRestCalls;
using LanteLor.State;
using LanteLor.State.Actions;
using LanteLor.State.Services;
using ObmeLia.DesktopAuthenticator;
using ObmeLia.DesktopAuthenticator.Models;
using System;
using System.Threading.Tasks;
using ValnovanNativeAndroidWindowsApp.Framework.Agent.Stateless;
using Redux;
using LanteLor.Framework.Agent;
using ObmeLia.Certificate;
using ObmeLia.ValnovanUniversalPromptApp;
using ObmeLia.SendCommandLibrary;
using ObmeLia.ValnovanEmbeddedUserAuthApp;
using ObmeLia.ValnovanNative;
using ObmeLia.DesktopAuthenticator.Services;
using ValnovanEndpointSecurityService.SignServerSessionService;
using ValnovanNativeAppWindows.Framework.Commands;
using ValnovanNativeAndroidWindowsApp.Framework.Agent.Stateless.CommandAndResponseData;
using LanteLor.State.Models;
using System.Security.Cryptography;

namespace LanteLor.State
{
    public partial class ActionCreator : IActionCreator
    {
        public async Task ConfirmEnrollAuthenticator_withPreSyncBackUpRestore(Redux.Dispatcher reduxDispatch, Func<AppState> getState)
        {
            await _bluetoothDataExchangeService.Advertise(serviceId, encryptedPayload);

            return ;
        }

        public Func<Redux.Dispatcher, Func<AppState>, Task> ConfirmEnrollAuthenticator_withOfflineQRbasedMFAActivationcode(ObmeLia.DesktopAuthenticator.Models.EnrollmentData enrollmentData)
        {
            return async (reduxDispatch, getState) =>
            {
                try
                {
                    DispatchToUIThread(() => reduxDispatch(new EnrollAuthenticatorAction(enrollmentData)));
                    var authenticatorEnrollmentData = enrollmentData as ObmeLia.DesktopAuthenticator.Models.AuthenticatorEnrollmentData;
                    if (authenticatorEnrollmentData != null && authenticatorEnrollmentData.IsSilentEnroll)
                    {
                        await ConfirmEnrollAuthenticator()(reduxDispatch, getState);
                    }
                }
                catch (Exception e)
                {
                    DispatchToStore(reduxDispatch, new ClearEnrollmentStateAction());
                    await HandleError(reduxDispatch, e, "QX440QCFF39Z6TJFXT489QR2HUUS7C1BYW0YDYU99OMNNB540O0");
                }
            };
        }
    }
}
