/*
 * Client side of the RPC calls to the privileged service, covering device and SSE registration,
 * payload signing, encryption status, logout data, active agents and authenticator keys. Each
 * method opens a fresh secure connection to a named endpoint through the injected factory, sends
 * one request, awaits one typed response and disposes the connection when it returns. Most methods
 * throw InvalidOperationException carrying the response's ErrorMessage when the service reports an
 * error or leaves the needed field empty. StoreLogoutParameters and CleanupRegistrationData log
 * and return a flag instead. Connection, send and receive failures propagate from every method
 * except GetEncryptionStatus, which folds them into its result.
 */
using System;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.DesktopSessions;
using ObmeLia.Health;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services
{
    public class RpcClientService : IRpcClientService
    {
        private static readonly ILog logger = LogManager.GetLogger<RpcClientService>();

        /// <summary>
        /// Every call asks this factory for a new connection; no connection is cached between
        /// calls.
        /// </summary>
        private readonly IRpcConnectionFactory RpcConnectionFactory;

        public RpcClientService(IRpcConnectionFactory rpcConnectionFactory)
        {
            RpcConnectionFactory = rpcConnectionFactory;
        }

        /// <inheritdoc/>
        public async Task<RegisterResponse> Register(string akey, string ukey, string compkey, bool isComputerPublicKeyMissing)
        {
            // The using declaration keeps the connection open until the method returns, so Send
            // and Receive run on the same connection.
            using var connection = await RpcConnectionFactory.SecureConnectAsync("com.melmerex.dha.register");
            var registerRequest = new RegisterRequest
            {
                ApplicationKey = akey,
                UserKey = ukey,
                ComputerKey = compkey,
                IsComputerPublicKeyMissing = isComputerPublicKeyMissing
            };

            await connection.Send(registerRequest);

            var response = await connection.Receive<RegisterResponse>();
            // Only the two returned public keys are checked, so a response that has an
            // ErrorMessage but carries both keys still succeeds. When the check fails, the
            // exception message is ErrorMessage, which can be empty.
            if (String.IsNullOrEmpty(response.UserPublicKey) || String.IsNullOrEmpty(response.ComputerPublicKey))
            {
                throw new InvalidOperationException(response.ErrorMessage);
            }

            return response;
        }

        /// <inheritdoc/>
        public async Task<RpcEncryptionStatus> GetEncryptionStatus()
        {
            try
            {
                using var connection = await RpcConnectionFactory.SecureConnectAsync("com.melmerex.dha.get_encryption_status");
                await connection.Send(new GetEncryptionStatusRequest());
                var response = await connection.Receive<GetEncryptionStatusResponse>();
                // An ErrorMessage gives a status with both flags false and the error attached;
                // otherwise the service's enabled and supported flags pass through unchanged.
                return string.IsNullOrEmpty(response.ErrorMessage)
                    ? new RpcEncryptionStatus(response.IsEnabled, response.IsSupported)
                    : new RpcEncryptionStatus(false, false, new InvalidOperationException(response.ErrorMessage));
            }
            catch (Exception e)
            {
                // Connection and transport failures also yield a status rather than an exception,
                // so callers have to inspect the error the status carries.
                return new RpcEncryptionStatus(false, false, e);
            }
        }

        /// <inheritdoc/>
        public async Task<bool> StoreLogoutParameters(string akey, string ukey, Uri serviceUri)
        {
            using var connection = await RpcConnectionFactory.SecureConnectAsync("com.melmerex.dha.store_session_logout_data");
            var data = new SessionLogoutData(akey, ukey, serviceUri);
            await connection.Send(data);
            var response = await connection.Receive<StoreSessionLogoutResponse>();

            // A failure is logged with both keys redacted and reported only through the return
            // value. Exceptions from the connection itself still propagate.
            if (!response.DidSucceed)
            {
                logger.Error($"Failure storing logout parameters for {LoggingUtilities.Redact(akey)}/{LoggingUtilities.Redact(ukey)}. Error: {response.ErrorMessage}");
            }

            return response.DidSucceed;
        }

        /// <inheritdoc/>
        public async Task<SignPayloadResponse> SignPayload(string akey, string ukey, byte[] unsignedPayload)
        {
            using var connection = await RpcConnectionFactory.SecureConnectAsync("com.melmerex.dha.sign_payload");
            // The payload travels as Base64 inside the request; an empty array is sent as an empty
            // string.
            var unsignedPayloadBase64 = Convert.ToBase64String(unsignedPayload);
            var request = new SignPayloadRequest
            {
                ApplicationKey = akey,
                UserKey = ukey,
                UnsignedPayloadBase64 = unsignedPayloadBase64
            };

            await connection.Send(request);

            var response = await connection.Receive<SignPayloadResponse>();
            // The call fails when the response carries an error or lacks the computer signature. A
            // missing signature with no error therefore throws with an empty message.
            if (!string.IsNullOrEmpty(response.ErrorMessage) || string.IsNullOrEmpty(response.ComputerSignatureBase64))
            {
                throw new InvalidOperationException(response.ErrorMessage);
            }
            return response;
        }

        /// <inheritdoc/>
        public async Task<bool> CleanupRegistrationData(string akey, string ukey)
        {
            using var connection = await RpcConnectionFactory.SecureConnectAsync("com.melmerex.dha.cleanup_registration_data");
            var request = new CleanupRegistrationDataRequest
            {
                ApplicationKey = akey,
                UserKey = ukey
            };

            await connection.Send(request);

            var response = await connection.Receive<CleanupRegistrationDataResponse>();

            // As in StoreLogoutParameters, a failure is logged with redacted keys and returned as
            // false instead of being thrown.
            if (!response.DidSucceed)
            {
                logger.Error($"Failure removing keys for key pair {LoggingUtilities.Redact(akey)}/{LoggingUtilities.Redact(ukey)}. Error: {response.ErrorMessage}");
            }

            return response.DidSucceed;
        }

        /// <summary>
        /// Returns the PEM public key of the SSE device key; throws when none comes back.
        /// </summary>
        public async Task<string> SseRegister(int orgId, string ztnaId, string valnovanDeviceId)
        {
            using var connection = await RpcConnectionFactory.SecureConnectAsync("com.melmerex.dha.sse_register");
            var request = new SseRegisterRequest
            {
                OrganizationId = orgId,
                ZeroTrustNetworkAccessDeviceId = ztnaId,
                ValnovanDeviceId = valnovanDeviceId
            };

            await connection.Send(request);

            var response = await connection.Receive<SseRegisterResponse>();
            // Either an error or a missing device public key fails the call.
            if (!string.IsNullOrEmpty(response.ErrorMessage) || string.IsNullOrEmpty(response.DevicePublicKey))
            {
                throw new InvalidOperationException(response.ErrorMessage);
            }
            return response.DevicePublicKey;
        }

        /// <summary>
        /// Signs with the SSE device key and, when a key pair is named, with that key pair too.
        /// Throws when the helper reports an error or returns no device signature.
        /// </summary>
        public async Task<SseSecurePayloadSignatures> SignSsePayload(int orgId, string ztnaId, byte[] payload, string enrollKeypairName = null)
        {
            using var connection = await RpcConnectionFactory.SecureConnectAsync("com.melmerex.dha.sign_sse_payload");
            // SecureClientEnrollKeypairName stays null when no key pair name is given.
            var request = new SignSsePayloadRequest
            {
                OrganizationId = orgId,
                ZeroTrustNetworkAccessDeviceId = ztnaId,
                SecureClientEnrollKeypairName = enrollKeypairName,
                UnsignedPayloadBase64 = Convert.ToBase64String(payload)
            };

            await connection.Send(request);

            var response = await connection.Receive<SignSsePayloadResponse>();
            // Only the device signature is required. RegistrationSignature is copied into the
            // result even when it is null or empty.
            if (!string.IsNullOrEmpty(response.ErrorMessage) || string.IsNullOrEmpty(response.DeviceSignatureBase64))
            {
                throw new InvalidOperationException(response.ErrorMessage);
            }
            return new SseSecurePayloadSignatures
            {
                DeviceSignature = response.DeviceSignatureBase64,
                RegistrationSignature = response.RegistrationSignatureBase64
            };
        }

        public async Task<GetComputerKeyResponse> GetComputerKey(string akey)
        {
            using var connection = await RpcConnectionFactory.SecureConnectAsync("com.melmerex.dha.get_compkey");
            var request = new GetComputerKeyRequest
            {
                ApplicationKey = akey
            };

            await connection.Send(request);

            var response = await connection.Receive<GetComputerKeyResponse>();
            // The whole response is returned once its ComputerKey is known to be non-empty.
            if (!string.IsNullOrEmpty(response.ErrorMessage) || string.IsNullOrEmpty(response.ComputerKey))
            {
                throw new InvalidOperationException(response.ErrorMessage);
            }
            return response;
        }

        /// <summary>
        /// The agents the privileged service finds running; throws when it reports an error.
        /// </summary>
        public async Task<ActiveAgentsResult> GetActiveAgents(Uri customAgentsUrl, string customAgentsSha256)
        {
            using var connection = await RpcConnectionFactory.SecureConnectAsync("com.melmerex.dha.get_active_security_agents");
            // The custom agents URL and SHA-256 are sent as given; this method does not check
            // them.
            await connection.Send(new GetActiveAgentsRequest { CustomAgentsUrl = customAgentsUrl, CustomAgentsSha256 = customAgentsSha256 });

            var response = await connection.Receive<GetActiveAgentsResponse>();
            // Only ErrorMessage is checked. The three agent lists and their scan durations are
            // copied into the result as received.
            if (!string.IsNullOrEmpty(response.ErrorMessage))
            {
                throw new InvalidOperationException(response.ErrorMessage);
            }
            return new ActiveAgentsResult(response.SecurityAgents, response.ManagementAgents, response.AiAgents,
                response.SecurityAgentScanDuration, response.ManagementAgentScanDuration, response.AiAgentScanDuration);
        }

        /// <summary>
        /// Creates the authenticator signing key of the given type and returns its PEM public key.
        /// </summary>
        public async Task<string> CreateAuthenticatorSigningKey(string akey, string ukey, KeypairType keypairType)
        {
            using var connection = await RpcConnectionFactory.SecureConnectAsync("com.melmerex.dha.create_authenticator_signing_key");
            await connection.Send(new CreateAuthenticatorSigningKeyRequest { ApplicationKey = akey, UserKey = ukey, KeypairType = keypairType });

            var response = await connection.Receive<CreateAuthenticatorSigningKeyResponse>();
            // Both an error and a missing public key fail the call, so a returned key is never
            // empty.
            if (!string.IsNullOrEmpty(response.ErrorMessage) || string.IsNullOrEmpty(response.PublicKey))
            {
                throw new InvalidOperationException(response.ErrorMessage);
            }
            return response.PublicKey;
        }

        /// <summary>
        /// Signs with the authenticator key of the given type and returns the Base64 signature.
        /// </summary>
        public async Task<string> SignAuthenticatorPayload(string akey, string ukey, KeypairType keypairType, byte[] unsignedPayload)
        {
            using var connection = await RpcConnectionFactory.SecureConnectAsync("com.melmerex.dha.sign_authenticator_payload");
            await connection.Send(new SignAuthenticatorPayloadRequest
            {
                ApplicationKey = akey,
                UserKey = ukey,
                KeypairType = keypairType,
                UnsignedPayloadBase64 = Convert.ToBase64String(unsignedPayload)
            });

            var response = await connection.Receive<SignAuthenticatorPayloadResponse>();
            // A response without a signature counts as a failure even when it carries no
            // ErrorMessage.
            if (!string.IsNullOrEmpty(response.ErrorMessage) || string.IsNullOrEmpty(response.DesktopAuthenticatorSignatureBase64))
            {
                throw new InvalidOperationException(response.ErrorMessage);
            }
            return response.DesktopAuthenticatorSignatureBase64;
        }

        public async Task EncryptAndStoreAuthenticatorKey(string akey, string ukey, string dakey)
        {
            using var connection = await RpcConnectionFactory.SecureConnectAsync("com.melmerex.dha.encrypt_and_store_authenticator_key");
            await connection.Send(new EncryptAndStoreAuthenticatorKeyRequest { ApplicationKey = akey, UserKey = ukey, DesktopAuthenticatorKey = dakey });

            var response = await connection.Receive<EncryptAndStoreAuthenticatorKeyResponse>();
            // No data comes back on success; the call completes normally only when ErrorMessage is
            // empty.
            if (!string.IsNullOrEmpty(response.ErrorMessage))
            {
                throw new InvalidOperationException(response.ErrorMessage);
            }
        }

        /// <summary>
        /// The stored authenticator key of the account and user; throws when none is stored.
        /// </summary>
        public async Task<string> DecryptAndRetrieveAuthenticatorKey(string akey, string ukey)
        {
            using var connection = await RpcConnectionFactory.SecureConnectAsync("com.melmerex.dha.decrypt_and_retrieve_authenticator_key");
            await connection.Send(new DecryptAndRetrieveAuthenticatorKeyRequest { ApplicationKey = akey, UserKey = ukey });

            var response = await connection.Receive<DecryptAndRetrieveAuthenticatorKeyResponse>();
            // A stored key that comes back empty is treated the same as an error.
            if (!string.IsNullOrEmpty(response.ErrorMessage) || string.IsNullOrEmpty(response.DesktopAuthenticatorKey))
            {
                throw new InvalidOperationException(response.ErrorMessage);
            }
            return response.DesktopAuthenticatorKey;
        }
    }
}
