/*
 * Answers the registration RPC. It creates a user signing key for an application and user key
 * pair, then gets or creates the computer signing key for the application. It stores the incoming
 * computer key in encrypted form only when none is stored or the stored one differs. The reply
 * carries both public keys and the measured times for user key creation and computer key
 * encryption. If any of these steps fails, the pair's keys are removed and an error response is
 * sent.
 */
using System;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Rpc.Handlers
{
    public class RegisterHandler : IRpcHandler
    {
        private static ILog logger = LogManager.GetLogger<RegisterHandler>();

        private readonly IRegistrationService RegistrationService;

        public RegisterHandler(IRegistrationService registrationService)
        {
            RegistrationService = registrationService;
        }

        public async Task Handle(IRpcConnection connection)
        {
            RegisterRequest request;
            // Only an ArgumentException from Receive is answered here, as missing parameters, and
            // it ends the call. Any other exception from Receive is not caught in this method.
            try
            {
                request = await connection.Receive<RegisterRequest>();
            }
            catch (ArgumentException)
            {
                await RpcUtilities.SendErrorResponse<RegisterResponse>(connection, "Error: missing parameters from request", logger);
                return;
            }
            var applicationKey = request.ApplicationKey;
            var userKey = request.UserKey;
            var computerKey = request.ComputerKey;
            var shouldResolveComputerPublicKeyMissing = request.IsComputerPublicKeyMissing;
            try
            {
                // The same timer is handed to both ThresholdTimer blocks, and Millis is read after
                // each block for the matching response field.
                var timer = new ElapsedTimeWrapper();
                logger.Info("Generating new key pair for " + LoggingUtilities.Redact(applicationKey) + "/" + LoggingUtilities.Redact(userKey));
                string userPublicKey;
                using (new ThresholdTimer(logger, "Creating user key pair", timer))
                {
                    userPublicKey = RegistrationService.CreateUserSigningKey(applicationKey, userKey);
                }
                var userKeypairCreationDurationMs = timer.Millis;

                logger.Info("Generating/retrieving key pair for " + LoggingUtilities.Redact(applicationKey));
                // The flag from the request is passed straight to the registration service along
                // with the application key.
                var computerPublicKey = RegistrationService.GetOrCreateValnovanComputerSigningKey(applicationKey, shouldResolveComputerPublicKeyMissing);

                // This stays 0 when the stored computer key already matches, so the response then
                // reports no encryption time.
                long compkeyEncryptionDurationMs = 0;
                if (ShouldWriteIncomingCompkey(applicationKey, computerKey))
                {
                    using (new ThresholdTimer(logger, "Encrypting computer key", timer))
                    {
                        RegistrationService.EncryptAndStoreCompkey(applicationKey, computerKey);
                        logger.Info("Computer key encryption complete for " + LoggingUtilities.Redact(applicationKey));
                    }
                    compkeyEncryptionDurationMs = timer.Millis;
                }

                var response = new RegisterResponse
                {
                    UserPublicKey = userPublicKey,
                    ComputerPublicKey = computerPublicKey,
                    UserKeypairCreationDuration = userKeypairCreationDurationMs,
                    CompkeyEncryptionDuration = compkeyEncryptionDurationMs,
                };

                logger.Info("Keypair generated successfully, sending response back to client");

                await connection.Send(response);
            }
            catch (Exception ex)
            {
                // This runs before the error reply, and because it catches its own exceptions, the
                // reply is still sent if removal fails.
                CleanupRegistrationData(applicationKey, userKey);
                await RpcUtilities.SendErrorResponse<RegisterResponse>(connection, ex.Message, logger);
            }
        }

        /// <summary>
        /// Returns true when no computer key is stored for akey, when the stored key decrypts to a
        /// different value, or when the check throws. For example, stored "k1" with incoming "k2"
        /// gives true. Stored "k1" with incoming "k1" gives false, and the write is skipped.
        /// </summary>
        private bool ShouldWriteIncomingCompkey(string akey, string incomingCompkey)
        {
            try
            {
                // The || short-circuits, so decryption is attempted only when a stored key exists.
                return !this.RegistrationService.CompkeyExists(akey) || this.RegistrationService.RetrieveAndDecryptCompkey(akey) != incomingCompkey;
            }
            catch (Exception)
            {
                // A failed check leans toward writing, so a stored key that cannot be read is
                // replaced by the incoming one.
                logger.Error("Unable to retrieve decrypt compkey for " + LoggingUtilities.Redact(akey) + ", will write a new one");
                return true;
            }
        }

        /// <summary>
        /// Removes both keys for the pair and swallows any error after reporting it, so the caller
        /// can still send its own error response.
        /// </summary>
        private void CleanupRegistrationData(string akey, string ukey)
        {
            try
            {
                logger.Info("Attempting to cleanup registration data for " + LoggingUtilities.Redact(akey)
                                                                        + ":" + LoggingUtilities.Redact(ukey));
                RegistrationService.RemoveKeys(akey, ukey);
            }
            catch (Exception exception)
            {
                logger.ErrorAndReport("Error while attempting to cleanup registration data for " + LoggingUtilities.Redact(akey)
                                                                                               + ":" + LoggingUtilities.Redact(ukey), exception);
            }
        }
    }
}
