/*
 * Handles an SSE registration RPC: it reads the request, checks both device ids, gets or creates a
 * signing key for the zero-trust device id and organization, and sends back that public key. After
 * the response is sent, the valnovan device id is encrypted and stored on a background task kept
 * in EncryptionTask. WaitForComputerKeyEncryption blocks until that task ends, so it only works
 * after a Handle call that reached the background step.
 */
using System;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Rpc.Handlers
{
    /// <summary>
    /// Generates a keypair for the device and organization of the SseRegisterRequest and returns the device public key.
    /// The device id is then encrypted and stored in the background.
    /// </summary>
    public class SseRegisterHandler : IRpcHandler
    {
        private readonly IRegistrationService RegistrationService;
        /// <summary>
        /// Shared between Handle and WaitForComputerKeyEncryption; each successful Handle call
        /// overwrites it, so only the latest task can be waited on.
        /// </summary>
        private Task EncryptionTask;
        private static ILog logger = LogManager.GetLogger<SseRegisterHandler>();

        public SseRegisterHandler(IRegistrationService registrationService)
        {
            RegistrationService = registrationService;
        }

        public async Task Handle(IRpcConnection connection)
        {
            SseRegisterRequest request = await connection.Receive<SseRegisterRequest>();
            int organizationId = request.OrganizationId;
            string valnovanDeviceId = request.ValnovanDeviceId;
            string zeroTrustNetworkAccessDeviceId = request.ZeroTrustNetworkAccessDeviceId;

            // Only the two device ids are checked; organizationId is passed on unchecked.
            if (string.IsNullOrEmpty(valnovanDeviceId) ||
                string.IsNullOrEmpty(zeroTrustNetworkAccessDeviceId))
            {
                await RpcUtilities.SendErrorResponse<SseRegisterResponse>(connection, "Error: missing parameters from request", logger);
                return;
            }

            try
            {
                logger.Info($"Generating new key pair for {organizationId}/{zeroTrustNetworkAccessDeviceId}");
                string publicKey = RegistrationService.GetOrCreateSSEComputerSigningKey(
                        zeroTrustNetworkAccessDeviceId, organizationId);

                var registerResponse = new SseRegisterResponse()
                {
                    DevicePublicKey = publicKey
                };
                logger.Info("Keypair generated successfully, sending response back to client");
                // The response goes out before encryption starts, so the client gets its key even
                // if the later encryption fails.
                await connection.Send(registerResponse);

                // The device key is encrypted in the background, as this might take longer than the window in which we must respond
                EncryptionTask = Task.Factory.StartNew(() =>
                {
                    // Failures are caught and logged here, so they never reach the outer catch or
                    // the caller.
                    try
                    {
                        RegistrationService.EncryptAndStoreValnovanDeviceId(
                            zeroTrustNetworkAccessDeviceId,
                            organizationId,
                            valnovanDeviceId);
                        logger.Info($"Device key encryption complete for {zeroTrustNetworkAccessDeviceId}");
                    }
                    catch (Exception e)
                    {
                        logger.ErrorAndReport($"Error while encrypting device key for {zeroTrustNetworkAccessDeviceId}", e);
                    }
                });
            }
            catch (Exception e)
            {
                // Covers key generation and send failures only; background errors are handled
                // inside the task.
                await RpcUtilities.SendErrorResponse<SseRegisterResponse>(connection, e.Message, logger);
            }
        }

        public void WaitForComputerKeyEncryption()
        {
            if (EncryptionTask == null)
            {
                // Also thrown on a second wait, because the finally block clears the task.
                throw new ArgumentNullException("Can't wait for encryption as the task was never started");
            }
            try
            {
                // Blocks the calling thread; any exception from the task is swallowed by the empty
                // catch.
                EncryptionTask.Wait();
            }
            catch
            { }
            finally
            {
                // Cleared so each task is waited on at most once.
                EncryptionTask = null;
            }
        }
    }
}
