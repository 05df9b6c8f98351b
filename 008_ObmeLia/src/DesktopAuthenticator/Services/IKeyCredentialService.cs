/*
 * Wraps Windows key credentials: checking availability, creating or fetching one by name, reading
 * its public key, and signing bytes. Creation returns the credential paired with its
 * KeyCredentialStatus.
 */
using System;
using System.Threading.Tasks;
using ObmeLia.DesktopAuthenticator.Models;
using Windows.Security.Credentials;

namespace ObmeLia.DesktopAuthenticator.Services
{
    public interface IKeyCredentialService
    {
        Task<bool> IsAvailable();
        Task<(KeyCredential, KeyCredentialStatus)> CreateKeyCredential(String name);
        string GetPublicKeyFromKeyCredential(KeyCredential keyCredential);
        Task<GetKeyCredentialResult> GetKeyCredential(String name);
        Task<SignWithKeyCredentialResult> SignPayload(KeyCredential keyCredential, byte[] payloadJsonBytes);
    }
}
