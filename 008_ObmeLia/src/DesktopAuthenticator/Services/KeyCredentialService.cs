using System;
using System.Threading.Tasks;
using ObmeLia.DesktopAuthenticator.Models;
using Windows.Security.Credentials;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;

namespace ObmeLia.DesktopAuthenticator.Services
{
    /// <summary>
    /// Windows Hello keys: created under a name once, then opened by that name to sign.
    /// </summary>
    public class KeyCredentialService : IKeyCredentialService
    {
        public async Task<bool> IsAvailable()
        {
            // Windows Hello's own answer on whether key credentials can be used by the current
            // user.
            return await KeyCredentialManager.IsSupportedAsync();
        }

        public async Task<(KeyCredential, KeyCredentialStatus)> CreateKeyCredential(string name)
        {
            // ReplaceExisting replaces any key already under this name, so signatures from the old
            // key no longer match the new public key.
            var result = await KeyCredentialManager.RequestCreateAsync(name, KeyCredentialCreationOption.ReplaceExisting);
            return (result.Credential, result.Status);
        }

        /// <summary>
        /// The Base64 SubjectPublicKeyInfo of the key.
        /// </summary>
        public string GetPublicKeyFromKeyCredential(KeyCredential keyCredential)
        {
            // Base64 SubjectPublicKeyInfo is the form sent to the service as the public key.
            return CryptographicBuffer.EncodeToBase64String(
                keyCredential.RetrievePublicKey(CryptographicPublicKeyBlobType.X509SubjectPublicKeyInfo));
        }

        public async Task<GetKeyCredentialResult> GetKeyCredential(string name)
        {
            var result = await KeyCredentialManager.OpenAsync(name);
            // Credential is set only on Success, so callers must check Status first.
            return result.Status == KeyCredentialStatus.Success
                ? new GetKeyCredentialResult(result.Status, result.Credential)
                : new GetKeyCredentialResult(result.Status);
        }

        /// <summary>
        /// Windows Hello asks the user to confirm; the signature is Base64.
        /// </summary>
        public async Task<SignWithKeyCredentialResult> SignPayload(KeyCredential keyCredential, byte[] payloadJsonBytes)
        {
            // The payload bytes are signed exactly as given, so they must be the same bytes that
            // are posted. The result is encoded only on Success.
            var result = await keyCredential.RequestSignAsync(CryptographicBuffer.CreateFromByteArray(payloadJsonBytes));
            return result.Status == KeyCredentialStatus.Success
                ? new SignWithKeyCredentialResult(result.Status, CryptographicBuffer.EncodeToBase64String(result.Result))
                : new SignWithKeyCredentialResult(result.Status);
        }
    }
}
