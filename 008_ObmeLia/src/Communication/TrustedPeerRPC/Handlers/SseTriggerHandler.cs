/*
 * Handles a trusted-peer trigger message by turning it into a signed device health report sent to
 * a caller-supplied URL. Handle deserializes the request, parses the org and user ids and checks
 * the report URL, replying with an error message if any of these fails. It then starts
 * TriggerHealthCheck on the thread pool. That method collects health data, serializes it, has the
 * RPC client sign the bytes and posts the signed payload. The reply waits for that result unless
 * the request asks for asynchronous handling.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using ObmeLia.Communication.TrustedPeerRPC.Messages;
using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.TrustedPeerRPC.Handlers
{
    /// <summary>
    /// Handles trigger requests that run a health check, sign the collected health data and report it to the requested report URL.
    /// </summary>
    public class SseTriggerHandler : TrustedPeerRPCHandler
    {
        private readonly IDeviceHealthReporter _deviceHealthReporter;
        private readonly IRpcClientService _rpcClientService;
        private readonly ISerializeService _serializeService;
        private static readonly ILog Logger = LogManager.GetLogger<SseTriggerHandler>();

        public SseTriggerHandler(IDeviceHealthReporter deviceHealthReporter, IRpcClientService rpcClientService, ISerializeService serializeService)
            : base(serializeService)
        {
            _deviceHealthReporter = deviceHealthReporter;
            _rpcClientService = rpcClientService;
            // Kept here as well as passed to the base so that TriggerHealthCheck can serialize the
            // outgoing report.
            _serializeService = serializeService;
        }

        /// <summary>
        /// The reply text carries either a validation error or the trigger result, where null means
        /// success or an asynchronous request that was not awaited.
        /// </summary>
        public override async Task<TrustedPeerMessage> Handle(TrustedPeerMessage message)
        {
            Logger.Debug("Received trigger request");
            string resultMessage = null;
            SseTriggerRequest sseTriggerRequest;
            try
            {
                sseTriggerRequest = SerializeRpcMessage<SseTriggerRequest>(message);
            }
            catch (TrustedPeerMessageError e)
            {
                Logger.Debug($"Got serialization error: {e.Data["DebugError"]}");
                // Only the user-facing message is returned, while the debug text stored in Data is
                // just logged.
                return await Task.FromResult(new TrustedPeerMessage(e.Message));
            }

            int orgId;
            int userId;
            try
            {
                // The base parser reports bad values by throwing ArgumentException, and its
                // message becomes the reply.
                ParseRpcIntParameter("orgId", sseTriggerRequest.OrgId, out orgId);
                ParseRpcIntParameter("userId", sseTriggerRequest.UserId, out userId);
            }
            catch (ArgumentException e)
            {
                return await Task.FromResult(new TrustedPeerMessage(e.Message));
            }

            Logger.Debug($"Parsed Trigger Request with following data: UserId - {userId}, OrdId - {orgId}, " +
                         $"ValnovanDeviceId - {sseTriggerRequest.ValnovanDeviceId}, ZtnaDeviceId - {sseTriggerRequest.ZtnaDeviceId}");

            Uri reportUrl;
            try
            {
                reportUrl = new Uri(sseTriggerRequest.ReportUrl);
                if (!WebUtilities.IsValidValnovanUri(reportUrl))
                {
                    // Throwing here sends a well-formed but disallowed URI to the same catch as a
                    // malformed or null string, so all give the same reply.
                    throw new ArgumentException();
                }
            }
            catch (Exception)
            {
                return await Task.FromResult(new TrustedPeerMessage("Invalid Report URL"));
            }

            // The comparison is exact and case-sensitive, so "True" or a missing value means
            // synchronous handling.
            var handleAsAsync = sseTriggerRequest.HandleAsAsync == "true";
            // The task starts in both modes, but in asynchronous mode it is never awaited and its
            // result string is dropped; TriggerHealthCheck catches its own exceptions.
            var triggerTask = Task.Run(() => TriggerHealthCheck(orgId, userId, reportUrl, sseTriggerRequest));
            if (!handleAsAsync)
            {
                resultMessage = await triggerTask;
            }

            Logger.Debug("Completed trigger request");
            // Wrapping in Task.FromResult and awaiting it just yields the message.
            return await Task.FromResult(new TrustedPeerMessage(resultMessage));
        }

        /// <summary>
        /// Wrapper around Task.Run for clarity since we have two branches that could trigger running a health check depending on if we are
        /// running this as a synchronous rpc or not.
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="userId"></param>
        /// <param name="reportUrl"></param>
        /// <param name="sseTriggerRequest"></param>
        /// <returns></returns>
        private async Task<string> TriggerHealthCheck(
            int orgId,
            int userId,
            Uri reportUrl,
            SseTriggerRequest sseTriggerRequest)
        {
            try
            {
                Logger.Debug("Performing health check");

                var healthCheckData = await _deviceHealthReporter.PerformHealthCheck(
                    sseTriggerRequest.TransactionId,
                    checkForOsUpdates : false,
                    communicationScheme : CommunicationScheme.Rpc
                );

                var reportingIdentifiers = new ReportingIdentifiers();
                reportingIdentifiers.OrgId = orgId;
                reportingIdentifiers.UserId = userId;
                reportingIdentifiers.ValnovanDeviceId = sseTriggerRequest.ValnovanDeviceId;
                reportingIdentifiers.ZtnaId = sseTriggerRequest.ZtnaDeviceId;

                // Only the transaction id, the collected data and the identifiers are filled in;
                // the other constructor arguments are null.
                var reportingData = new HealthCheckData(sseTriggerRequest.TransactionId, null, null, null, null, healthCheckData)
                {
                    ReportingIdentifiers = reportingIdentifiers
                };

                // Hardware security is checked after the report object is built, and when it is
                // absent nothing is signed or sent.
                if (!healthCheckData.SupportsHardwareSecurity)
                {
                    return "NoHardwareSecurityFailure";
                }

                var serializedHealthCheckData = _serializeService.WriteObjectToString(reportingData);
                var serializedHealthCheckBytes = Encoding.UTF8.GetBytes(serializedHealthCheckData);
                // The base64 text encodes the same bytes that are signed, so a receiver can decode
                // it and check the signatures against it.
                var base64HealthCheckData = Convert.ToBase64String(serializedHealthCheckBytes);

                Logger.Debug("Making request to sign registration payload");
                // Signs the raw UTF-8 bytes, not the base64 string.
                var signatures = await _rpcClientService.SignSsePayload(orgId, sseTriggerRequest.ZtnaDeviceId, serializedHealthCheckBytes);

                var payload = new SseSecurePayload()
                {
                    Payload = new SecurePayload<SseSecurePayloadSignatures>(base64HealthCheckData, signatures)
                };

                Logger.Debug($"Sending trigger health payload to {reportUrl}");
                var reportingResult = await _deviceHealthReporter.ReportSseSecurePayload(reportUrl, payload);
                if (!reportingResult.Success)
                {
                    return "ReportingFailure";
                }
            }
            catch (Exception e) when (e is TimeoutException || e is UnauthorizedAccessException || e is InvalidOperationException)
            {
                // These three exception types map to this message wherever they are raised in the
                // try block, including the health check and the report call, not only signing.
                return "Unable to sign health payload";
            }
            catch (Exception)
            {
                // Any other exception becomes a generic failure string instead of propagating.
                return "Unknown failure";
            }

            // Null marks success.
            return null;
        }
    }
}
