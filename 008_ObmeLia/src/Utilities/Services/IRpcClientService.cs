/*
 * Asynchronous RPC requests from this program to a service, most of them keyed by an akey and ukey
 * pair: registration, payload signing, cleanup, logout parameter storage, SSE registration and
 * signing, encryption status, active agent lookup, and authenticator key creation, signing and
 * storage.
 */
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.DesktopSessions;
using ObmeLia.Health;

namespace ObmeLia.Utilities.Services
{
    public interface IRpcClientService
    {
        /// <summary>
        /// The result is nullable, and the flag passes on whether the computer's public key is
        /// missing.
        /// </summary>
        Task<RegisterResponse?> Register(string akey, string ukey, string compkey, bool isComputerPublicKeyMissing);
        Task<SignPayloadResponse> SignPayload(string akey, string ukey, byte[] unsignedPayload);
        Task<bool> CleanupRegistrationData(string akey, string ukey);
        Task<GetComputerKeyResponse?> GetComputerKey(string akey);
        Task<bool> StoreLogoutParameters(string akey, string ukey, Uri serviceUri);
        Task<string> SseRegister(int orgId, string ztnaId, string valnovanDeviceId);
        Task<SseSecurePayloadSignatures> SignSsePayload(int orgId, string ztnaId, byte[] payload, string enrollKeypairName = null);
        /// <summary>
        /// The disk encryption state as the service reads it; a failed call is returned with its
        /// exception rather than thrown.
        /// </summary>
        Task<RpcEncryptionStatus> GetEncryptionStatus();
        /// <summary>
        /// The custom agents URL is passed together with a SHA-256 string.
        /// </summary>
        Task<ActiveAgentsResult> GetActiveAgents(Uri customAgentsUrl, string customAgentsSha256);
        Task<string> CreateAuthenticatorSigningKey(string akey, string ukey, KeypairType keypairType);
        Task<string> SignAuthenticatorPayload(string akey, string ukey, KeypairType keypairType, byte[] unsignedPayload);
        Task EncryptAndStoreAuthenticatorKey(string akey, string ukey, string dakey);
        Task<string> DecryptAndRetrieveAuthenticatorKey(string akey, string ukey);
    }
}
