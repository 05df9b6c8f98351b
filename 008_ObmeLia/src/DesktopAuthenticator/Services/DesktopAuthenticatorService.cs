using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.Extensions;
using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using Windows.Security.Credentials;
using Windows.Security.Credentials.UI;

namespace ObmeLia.DesktopAuthenticator.Services
{
    /// <summary>
    /// Enrolls this device as an authenticator for an account's user and answers its MFA
    /// requests. The authenticator key is a Windows Hello key when biometrics are required, else
    /// the privileged service's key; every message to the service is a payload signed with it.
    /// </summary>
    public class DesktopAuthenticatorService : IDesktopAuthenticatorService
    {
        private static readonly ILog logger = LogManager.GetLogger<DesktopAuthenticatorService>();

        private readonly IDeviceHealthReporter _deviceHealthReporter;
        private readonly IHealthInformationService _healthInformationService;
        private readonly ISerializeService _serializeService;
        private readonly IRpcClientService _rpcClientService;
        private readonly IKeyCredentialService _keyCredentialService;
        private readonly ILocalDataService _localDataService;

        public DesktopAuthenticatorService(IDeviceHealthReporter deviceHealthReporter,
            IHealthInformationService healthInformationService, ISerializeService serializeService,
            IRpcClientService rpcClientService, IKeyCredentialService keyCredentialService,
            ILocalDataService localDataService)
        {
            _deviceHealthReporter = deviceHealthReporter;
            _healthInformationService = healthInformationService;
            _serializeService = serializeService;
            _rpcClientService = rpcClientService;
            _keyCredentialService = keyCredentialService;
            _localDataService = localDataService;
        }

        /// <summary>
        /// Creates the authenticator key, keeps the desktop authenticator key and sends the
        /// signed enrollment. The Windows Hello status is returned for a biometric enrollment
        /// (the enrollment stops at a status other than Success), null for the other.
        /// </summary>
        public async Task<KeyCredentialStatus?> ConfirmEnrollment(EnrollmentData enrollmentData)
        {
            // Health data is gathered before any key is created, so a failing health check leaves
            // no key behind.
            var payload = new EnrollAuthenticatorPayload
            {
                TransactionId = enrollmentData.TransactionId,
                RequestTraceGroup = enrollmentData.RequestTraceGroup,
                DesktopAuthenticatorKey = enrollmentData.DesktopAuthenticatorKey,
                OriginNonce = enrollmentData.OriginNonce,
                AccountKey = enrollmentData.AccountKey,
                UserKey = enrollmentData.UserKey,
                AuthenticatorHealthCheckData = await GetAuthenticatorHealthCheckData()
            };

            if (enrollmentData.BiometricsRequired)
            {
                // The key is created with ReplaceExisting, so re-enrolling the same account and
                // user replaces the earlier Windows Hello key.
                var (credential, status) = await _keyCredentialService.CreateKeyCredential(
                    KeyCredentialName(enrollmentData.AccountKey, enrollmentData.UserKey));
                if (status != KeyCredentialStatus.Success)
                {
                    // A declined or failed Windows Hello prompt stops here, before the
                    // authenticator key is stored or anything is posted.
                    return status;
                }
                payload.DesktopAuthenticatorPublicKey = _keyCredentialService.GetPublicKeyFromKeyCredential(credential);
                payload.KeypairType = KeypairType.HardwareBackedBiometricRsa.GetDescription();
            }
            else
            {
                // The privileged service makes the key pair; the returned value is the public key
                // that goes into the payload.
                payload.DesktopAuthenticatorPublicKey = await _rpcClientService.CreateAuthenticatorSigningKey(
                    enrollmentData.AccountKey, enrollmentData.UserKey, KeypairType.HardwareBacked);
                payload.KeypairType = KeypairType.HardwareBacked.GetDescription();
            }

            // The key is stored before posting, so it stays stored even when the post then throws.
            await _rpcClientService.EncryptAndStoreAuthenticatorKey(enrollmentData.AccountKey, enrollmentData.UserKey,
                enrollmentData.DesktopAuthenticatorKey);

            // On the biometric path, signing opens the key again and asks Windows Hello to
            // confirm. A status other than Success returns without posting.
            var signedStatus = await SignAndPost(enrollmentData.EnrollmentUrl, payload, enrollmentData.AccountKey,
                enrollmentData.UserKey, enrollmentData.BiometricsRequired);
            // Non-biometric signing always returns Success, so null tells the caller that no
            // Windows Hello status applies.
            return enrollmentData.BiometricsRequired ? signedStatus : null;
        }

        /// <summary>
        /// Tells the service the user declined; no key exists yet, so nothing is signed.
        /// </summary>
        public async Task CancelEnrollment(EnrollmentData enrollmentData)
        {
            var payload = new EnrollAuthenticatorPayload
            {
                TransactionId = enrollmentData.TransactionId,
                RequestTraceGroup = enrollmentData.RequestTraceGroup,
                DesktopAuthenticatorKey = enrollmentData.DesktopAuthenticatorKey,
                OriginNonce = enrollmentData.OriginNonce,
                AccountKey = enrollmentData.AccountKey,
                UserKey = enrollmentData.UserKey,
                CancelledByUser = true
            };
            // Sent with empty signatures, since at cancellation no key exists to sign with.
            await Post(enrollmentData.EnrollmentUrl, new DesktopAuthenticatorSecurePayloadSignatures(),
                _serializeService.WriteObjectToArray(payload));
        }

        public async Task CompleteEnrollment(AuthenticatorEnrollmentResponseData enrollmentData)
        {
            var payload = new EnrollAuthenticatorContinuePayload
            {
                AuthenticatorContinue = true,
                TransactionId = enrollmentData.TransactionId,
                RequestTraceGroup = enrollmentData.RequestTraceGroup,
                DesktopAuthenticatorKey = enrollmentData.DesktopAuthenticatorKey,
                OriginNonce = enrollmentData.OriginNonce,
                Identifiers = (await _deviceHealthReporter.PerformHealthCheck()).Identifiers
            };
            // Signs with Windows Hello only when a Windows Hello key exists for this account and
            // user.
            var useWindowsHello = await HasWindowsHelloSigningKey(enrollmentData.AccountKey, enrollmentData.UserKey);
            await SignAndPost(enrollmentData.ContinueRegistrationUrl, payload, enrollmentData.AccountKey,
                enrollmentData.UserKey, useWindowsHello);
        }

        /// <summary>
        /// Sends the user's answer. A Windows Hello key is added first when the request asks for
        /// one; if Windows Hello is not confirmed the request is denied.
        /// </summary>
        public async Task<MfaResponse> SendMfaResponse(AuthenticatorMfaData mfaData, MfaResponse mfaResponse)
        {
            var payload = new AuthenticatorMfaPayload
            {
                TransactionId = mfaData.TransactionId,
                RequestTraceGroup = mfaData.RequestTraceGroup,
                DesktopAuthenticatorKey = mfaData.DesktopAuthenticatorKey,
                OriginNonce = mfaData.OriginNonce,
                Identifiers = (await _deviceHealthReporter.PerformHealthCheck()).Identifiers
            };

            var useWindowsHello = mfaData.UseWindowsHello;
            // A key is created only for an approval that needs a new key pair over Windows Hello.
            // A deny is sent as it is.
            if (mfaResponse == MfaResponse.Approve && mfaData.NeedsAdditionalKeypairEnrollment && useWindowsHello)
            {
                var (credential, status) = await _keyCredentialService.CreateKeyCredential(
                    KeyCredentialName(mfaData.AccountKey, mfaData.UserKey));
                if (status == KeyCredentialStatus.Success)
                {
                    payload.NewPublicKey = _keyCredentialService.GetPublicKeyFromKeyCredential(credential);
                    payload.NewKeypairType = KeypairType.HardwareBackedBiometricRsa.GetDescription();
                }
                else
                {
                    // Key creation was not confirmed, so the answer becomes a deny signed with the
                    // service's key.
                    mfaResponse = MfaResponse.Deny;
                    useWindowsHello = false;
                }
            }

            payload.MfaResponse = mfaResponse.GetDescription();
            var signedStatus = await SignAndPost(mfaData.MfaUrl, payload, mfaData.AccountKey, mfaData.UserKey, useWindowsHello);
            // Windows Hello signing failed or was declined, so nothing was posted. A deny signed
            // with the service's key is sent in its place and overrides the user's answer.
            if (signedStatus != KeyCredentialStatus.Success)
            {
                payload.MfaResponse = MfaResponse.Deny.GetDescription();
                await SignAndPost(mfaData.MfaUrl, payload, mfaData.AccountKey, mfaData.UserKey, false);
                return MfaResponse.Deny;
            }
            return mfaResponse;
        }

        /// <summary>
        /// The stored desktop authenticator key of the account and user when the request names
        /// it; null otherwise.
        /// </summary>
        public async Task<string> RetrieveMatchingDesktopAuthenticatorKey(string accountKey, string userKey,
            IEnumerable<string> validDesktopAuthenticatorKeys)
        {
            try
            {
                var desktopAuthenticatorKey = await _rpcClientService.DecryptAndRetrieveAuthenticatorKey(accountKey, userKey);
                // A stored key that the request does not list gives null. A missing or
                // undecryptable key also gives null, through the catch.
                return validDesktopAuthenticatorKeys.Contains(desktopAuthenticatorKey) ? desktopAuthenticatorKey : null;
            }
            catch (Exception e)
            {
                // The account key is redacted before it is logged.
                logger.Warn("No desktop authenticator key is stored for " + LoggingUtilities.Redact(accountKey), e);
                return null;
            }
        }

        /// <summary>
        /// Windows Hello is set up for this user (a PIN or biometric sign-in exists).
        /// </summary>
        public Task<bool> IsWindowsHelloAvailable()
        {
            return _keyCredentialService.IsAvailable();
        }

        /// <summary>
        /// The device can use Windows Hello, set up or not.
        /// </summary>
        public async Task<bool> IsWindowsHelloSupported()
        {
            var availability = await UserConsentVerifier.CheckAvailabilityAsync();
            // Every other state, such as NotConfiguredForUser, still counts as supported.
            return availability != UserConsentVerifierAvailability.DeviceNotPresent
                && availability != UserConsentVerifierAvailability.DisabledByPolicy;
        }

        public async Task<bool> HasWindowsHelloSigningKey(string accountKey, string userKey)
        {
            var result = await _keyCredentialService.GetKeyCredential(KeyCredentialName(accountKey, userKey));
            // Any status other than Success, NotFound included, counts as no key.
            return result.Status == KeyCredentialStatus.Success;
        }

        /// <summary>
        /// A desktop authenticator key is stored for the account and user.
        /// </summary>
        public bool WasVDDAEnrolled(string accountKey, string userKey)
        {
            try
            {
                // Blocks the caller until the key is read. Task.Run keeps the await off the
                // caller's synchronization context. Any exception counts as not enrolled.
                return !string.IsNullOrEmpty(Task.Run(() => _rpcClientService.DecryptAndRetrieveAuthenticatorKey(accountKey, userKey))
                    .GetAwaiter().GetResult());
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creating and opening must use this same name. For example, akey "A1" and ukey "U2" give
        /// "authenticator-A1-U2".
        /// </summary>
        private static string KeyCredentialName(string accountKey, string userKey) => $"authenticator-{accountKey}-{userKey}";

        private async Task<AuthenticatorHealthCheckData> GetAuthenticatorHealthCheckData()
        {
            var healthCheckData = await _deviceHealthReporter.PerformHealthCheck();
            // An unknown (null) IsPasswordSet is reported as false.
            return new AuthenticatorHealthCheckData
            {
                OperatingSystem = healthCheckData.OperatingSystem,
                DeviceName = healthCheckData.DeviceName,
                OSVersion = healthCheckData.OSVersion,
                OSBuildVersion = healthCheckData.OSBuildVersion,
                IsEncryptionEnabled = healthCheckData.IsEncryptionEnabled,
                IsFirewallEnabled = healthCheckData.IsFirewallEnabled,
                IsPasswordSet = healthCheckData.IsPasswordSet == true,
                ElveMexVersion = _healthInformationService.GetApplicationVersion(),
                Identifiers = healthCheckData.Identifiers
            };
        }

        /// <summary>
        /// Signs with the Windows Hello key or with the privileged service's key and posts. A
        /// Windows Hello status other than Success is returned without posting.
        /// </summary>
        private async Task<KeyCredentialStatus> SignAndPost<TPayload>(Uri requestUri, TPayload payload, string accountKey,
            string userKey, bool useWindowsHello)
        {
            var payloadBytes = _serializeService.WriteObjectToArray(payload);
            var signatures = new DesktopAuthenticatorSecurePayloadSignatures();

            // Exactly one of the two signature fields is set, depending on the key used.
            if (useWindowsHello)
            {
                var opened = await _keyCredentialService.GetKeyCredential(KeyCredentialName(accountKey, userKey));
                if (opened.Status != KeyCredentialStatus.Success)
                {
                    // Returned without posting; callers treat any status other than Success as not
                    // sent.
                    return opened.Status;
                }
                // The user is asked to confirm with Windows Hello here.
                var signed = await _keyCredentialService.SignPayload(opened.Credential, payloadBytes);
                if (signed.Status != KeyCredentialStatus.Success)
                {
                    return signed.Status;
                }
                signatures.DesktopAuthenticatorBiometricSignature = signed.Signature;
            }
            else
            {
                signatures.DesktopAuthenticatorSignature = await _rpcClientService.SignAuthenticatorPayload(accountKey, userKey,
                    KeypairType.HardwareBacked, payloadBytes);
            }

            await Post(requestUri, signatures, payloadBytes);
            return KeyCredentialStatus.Success;
        }

        private async Task Post(Uri requestUri, DesktopAuthenticatorSecurePayloadSignatures signatures, byte[] payloadBytes)
        {
            // The exact signed bytes are posted, Base64-encoded, next to their signatures.
            var result = await _deviceHealthReporter.GenerateAndPostSecurePayload(requestUri, signatures, payloadBytes);
            if (!result.Success)
            {
                throw new InvalidOperationException($"The authenticator message to {requestUri.Host} was refused: {(int)result.StatusCode} {result.ReasonPhrase}");
            }
        }
    }
}
