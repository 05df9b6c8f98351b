/*
 * Registers the device over a trusted-peer RPC request. Handle deserializes the request, parses
 * the enrollment JWT payload and then runs Initialize on a background task. Initialize runs a
 * health check, obtains a posture key, serializes and signs a registration payload, and posts it
 * to the payload's posture URL. Initialize reports its outcome as a string that is empty on
 * success and holds an error code otherwise. In blocking mode Handle awaits that string and
 * returns it. In async mode Handle replies at once and the outcome is discarded.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using JetBrains.Annotations;
using ObmeLia.Communication.TrustedPeerRPC.Messages;
using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using ObmeLia.Web.Models;
using ObmeLia.Web.Services;

namespace ObmeLia.Communication.TrustedPeerRPC.Handlers
{
    public class SseRegisterHandler : TrustedPeerRPCHandler
    {

        private static readonly ILog Logger = LogManager.GetLogger<SseRegisterHandler>();

        private readonly IDeviceHealthReporter _deviceHealthReporter;
        private readonly IRpcClientService _rpcClientService;
        private readonly ISerializeService _serializeService;
        private readonly IJwtService _jwtService;
        private readonly TimeSpan _staleRequestTimeout;

        private const string STALE_REQUEST_ERROR = "StaleRegistrationRequest";

        public SseRegisterHandler([NotNull] IDeviceHealthReporter deviceHealthReporter,
                                  [NotNull] IRpcClientService rpcClientService,
                                  [NotNull] ISerializeService serializeService,
                                  [NotNull] IJwtService jwtService,
                                  TimeSpan? staleRequestTimeout = null) : base(serializeService)
        {
            _deviceHealthReporter = deviceHealthReporter;
            _rpcClientService = rpcClientService;
            _serializeService = serializeService;
            _jwtService = jwtService;
            // When no timeout is passed, the default is 60000 ms, so a blocking request is stale
            // once 60 seconds have elapsed since Handle started its stopwatch.
            _staleRequestTimeout = staleRequestTimeout ?? TimeSpan.FromMilliseconds(60000);
        }

        public override async Task<TrustedPeerMessage> Handle([NotNull] TrustedPeerMessage message)
        {
            string result = null;
            // Started before deserialization and JWT parsing, so the staleness checks in
            // Initialize also count the time spent on those steps.
            var requestAge = Stopwatch.StartNew();
            Logger.Debug("Received sse registration request");

            SseRegistrationRequest sseRegistrationRequest;
            try
            {
                sseRegistrationRequest = SerializeRpcMessage<SseRegistrationRequest>(message);
            }
            catch (TrustedPeerMessageError error)
            {
                Logger.Debug(string.Format("Got serialization error: {0}", error.Data["DebugError"]));
                // A serialization failure becomes the reply text, and no health check or
                // registration is attempted.
                return new TrustedPeerMessage(error.Message);
            }

            ValnovanEnrollJwt valnovanEnrollJwtPayload = null;
            try
            {
                valnovanEnrollJwtPayload = _jwtService.ParseJwtPayload<ValnovanEnrollJwt>(sseRegistrationRequest.EnrollJsonWebToken);
                valnovanEnrollJwtPayload.SetPostureUrl();
            }
            catch (Exception error)
            {
                // Any exception from parsing the token or from SetPostureUrl ends the request
                // here, with the exception message as the reply.
                return new TrustedPeerMessage(error.Message);
            }

            Logger.Debug(
                $"Parsed Registration Request with following data: UserId - {valnovanEnrollJwtPayload.UserId}, OrdId - {valnovanEnrollJwtPayload.OrgId}, " 
                                             + $"ValnovanDeviceId - {valnovanEnrollJwtPayload.ValnovanDeviceId}, ZtnaDeviceId - {valnovanEnrollJwtPayload.ZtnaDeviceId}"
            );
            
            // Only the exact lowercase string "true" selects async mode; "True", null or any other
            // value means the caller waits for the result.
            bool handleAsAsync = sseRegistrationRequest.HandleAsAsync == "true";

            // Task.Run starts Initialize in both modes; only blocking mode awaits it below.
            // Initialize catches its own exceptions, so an un-awaited task ends with an error
            // string rather than a fault.
            Task<string> task = Task.Run(() => Initialize(valnovanEnrollJwtPayload, sseRegistrationRequest, handleAsAsync, requestAge));

            if (!handleAsAsync)
            {
                result = await task;
            }

            Logger.Debug($"Completed registration request");
            // In async mode result is still null here. In blocking mode an empty string means
            // success and any other value is the error code from Initialize.
            return new TrustedPeerMessage(result);
        }

        private async Task<string> Initialize(ValnovanEnrollJwt valnovanEnrollJwtPayload,
                                              SseRegistrationRequest sseRegistrationRequest,
                                              bool handleAsAsync,
                                              Stopwatch requestAge)
        {
            // Stays empty unless a step below fails, so an empty return signals success to Handle.
            string errorMessage = string.Empty;
            
            try
            {
                IHealthCheckData healthCheckData;

                Logger.Debug("Performing health check");
                healthCheckData = await _deviceHealthReporter.PerformHealthCheck(valnovanEnrollJwtPayload.TransactionId, false, CommunicationScheme.Rpc);
                // A device without hardware security support is rejected before any key or signing
                // RPC is made.
                if (!healthCheckData.SupportsHardwareSecurity) {
                    Logger.Debug("NoHardwareSecurityFailure");
                    errorMessage = "NoHardwareSecurityFailure";
                    return errorMessage;
                }

                // The first stale check comes before the key RPC, so a client that has given up
                // triggers no key creation.
                if (IsStaleRequest(handleAsAsync, requestAge, "before key registration"))
                    return STALE_REQUEST_ERROR;

                Logger.Debug("Making request to get or create device key pair");
                string postureKey = await _rpcClientService.SseRegister(valnovanEnrollJwtPayload.OrgId, valnovanEnrollJwtPayload.ZtnaDeviceId, valnovanEnrollJwtPayload.ValnovanDeviceId);
                
                var registrationData = new SseRegistrationData(valnovanEnrollJwtPayload.TransactionId, 
                                                               postureKey, 
                                                               sseRegistrationRequest.EnrollJsonWebToken,
                                                               new ReportingIdentifiers
                                                               {
                                                                   OrgId = valnovanEnrollJwtPayload.OrgId,
                                                                   UserId = valnovanEnrollJwtPayload.UserId,
                                                                   ValnovanDeviceId = valnovanEnrollJwtPayload.ValnovanDeviceId,
                                                                   ZtnaId = valnovanEnrollJwtPayload.ZtnaDeviceId
                                                               },
                                                               healthCheckData);
                
                // The serialized JSON is turned into UTF-8 bytes, and those same bytes are sent
                // for signing. The Base64 form of the bytes goes into the payload, so the
                // signatures cover exactly the encoded text.
                string unencodedRegistrationRequest = _serializeService.WriteObjectToString(registrationData);
                
                byte[] bytes = Encoding.UTF8.GetBytes(unencodedRegistrationRequest);
                string encodedRequest = Convert.ToBase64String(bytes);

                Logger.Debug("Making request to sign SSE registration payload");
                var signaturesJson = await _rpcClientService.SignSsePayload(valnovanEnrollJwtPayload.OrgId, valnovanEnrollJwtPayload.ZtnaDeviceId, bytes,
                                                                            sseRegistrationRequest.EnrollKeyFilepath);

                var sseSecurePayload = new SseSecurePayload
                {
                    Payload = new SecurePayload<SseSecurePayloadSignatures>(encodedRequest, signaturesJson)
                };

                // The second stale check comes after signing but before posting. For example, with
                // the 60 s default, a blocking request at 61 s elapsed returns
                // StaleRegistrationRequest and nothing is posted.
                if (IsStaleRequest(handleAsAsync, requestAge, "before posting registration")) {
                    return STALE_REQUEST_ERROR;
                }

                Logger.Debug($"Sending SSE registration payload to {valnovanEnrollJwtPayload.PostureUrl.AbsoluteUri}");
                var result = await _deviceHealthReporter.ReportSseSecurePayload(valnovanEnrollJwtPayload.PostureUrl, sseSecurePayload);
                // A rejected post is logged and its code is kept. The method still falls through
                // to the final return rather than throwing.
                if (!result.Success)
                {
                    Logger.Error($"SSE registration was rejected by the backend");
                    errorMessage = "RegistrationFailure";
                }

                healthCheckData = null;
                encodedRequest = null;
            }
            catch (Exception e) when (e is TimeoutException || e is UnauthorizedAccessException || e is InvalidOperationException) 
            {
                Logger.Error($"SSE registration failed", e);
                // The filter matches by exception type only, so a timeout, access or
                // invalid-operation exception from any step, including the health check or the
                // post, yields this same message.
                errorMessage = $"Unable to sign health payload";
            }
            catch (Exception e)
            {
                Logger.Error($"SSE registration failed with an unexpected error", e);
                // Every other exception collapses to a generic code; the details go only to the
                // log.
                errorMessage = "Unknown failure";
            }

            return errorMessage;
        }

        /// <summary>
        /// Returns true when a blocking request has waited longer than <see cref="_staleRequestTimeout"/>
        /// and the caller should bail out instead of doing more work the client has already
        /// given up on. Requests handled asynchronously are never treated as stale.
        /// </summary>
        private bool IsStaleRequest(bool handleAsAsync, Stopwatch requestAge, string stage)
        {
            // Async requests skip the age check entirely, because no client is waiting on the
            // reply.
            if (handleAsAsync)
                return false;

            // The comparison is strict, so an elapsed time exactly equal to the timeout already
            // counts as stale. For example, 60.0 s against a 60 s timeout returns true.
            if (requestAge.Elapsed < _staleRequestTimeout)
                return false;

            Logger.Warn($"Dropping stale SSE registration request {stage}: received {requestAge.Elapsed.TotalSeconds:F0}s ago.");

            return true;
        }
    }
}
