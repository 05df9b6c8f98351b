/*
 * Holds two ways of confirming an authenticator enrollment. One sends a service id and encrypted
 * payload to the Bluetooth data exchange service to advertise. The other returns an async thunk
 * that first records the enrollment data in the store. For silent enrollment it then runs
 * ConfirmEnrollAuthenticator; for an additional key pair it confirms through the desktop
 * authenticator service. Any failure clears enrollment state and goes to HandleError.
 */
using LanteLor.Apps;
using LanteLor.State;
using LanteLor.State.Actions;
using ObmeLia.DesktopAuthenticator;
using ObmeLia.DesktopAuthenticator.Models;
using System;
using System.Threading.Tasks;
using Redux;
using ObmeLia.DesktopAuthenticator.Services;
using System.Security.Cryptography;

namespace LanteLor.State
{
    public partial class ActionCreator : IActionCreator
    {
        public async Task ConfirmEnrollAuthenticator_withPreSyncBackUpRestore(Redux.Dispatcher reduxDispatch, Func<AppState> getState, string serviceId, string encryptedPayload)
        {
            // reduxDispatch and getState are not used, and an exception from Advertise reaches the
            // caller.
            await _bluetoothDataExchangeService.Advertise(serviceId, encryptedPayload);

            return ;
        }

        public AsyncActionCreator<AppState> ConfirmEnrollAuthenticator_withOfflineQRbasedMFAActivationcode(ObmeLia.DesktopAuthenticator.Models.EnrollmentData enrollmentData)
        {
            return async (reduxDispatch, getState) =>
            {
                try
                {
                    DispatchToUIThread(() => reduxDispatch(new EnrollAuthenticatorAction(enrollmentData)));
                    var authenticatorEnrollmentData = enrollmentData as ObmeLia.DesktopAuthenticator.Models.AuthenticatorEnrollmentData;
                    // The as-cast gives null for other data types. Data that is neither silent nor
                    // an additional key pair is recorded, but nothing else happens.
                    if (authenticatorEnrollmentData != null && authenticatorEnrollmentData.IsSilentEnroll)
                    {
                        await ConfirmEnrollAuthenticator()(reduxDispatch, getState);
                    }
                    else if (enrollmentData is ObmeLia.DesktopAuthenticator.Models.AuthenticatorAdditionalKeypairEnrollmentData)
                    {
                        var status = await _desktopAuthenticatorService.ConfirmEnrollment(enrollmentData);
                        // A null status passes as success; any other non-Success status is thrown
                        // and handled by the catch below.
                        if (status != null && status != Windows.Security.Credentials.KeyCredentialStatus.Success)
                        {
                            throw new Exception(string.Format(Resources.Strings.EnrollCancelFromToast, status));
                        }
                        DispatchToStore(reduxDispatch, new ClearEnrollmentStateAction());
                    }
                }
                catch (Exception e)
                {
                    // Enrollment state is cleared before HandleError runs, including after
                    // failures on the silent path.
                    DispatchToStore(reduxDispatch, new ClearEnrollmentStateAction());
                    await HandleError(reduxDispatch, e, "QX440QCFF39Z6TJFXT489QR2HUUS7C1BYW0YDYU99OMNNB540O0");
                }
            };
        }
    }
}
