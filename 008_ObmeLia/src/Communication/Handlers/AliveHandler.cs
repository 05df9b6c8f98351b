/*
 * Answers a GET liveness probe by setting 204 No Content and logging the request URL, without
 * reading a body or calling the URI handler. The route lists only the origin option, so any origin
 * that passes origin enforcement can reach it. The class also holds two private helpers: one tests
 * whether a SID string is the well-known anonymous SID, and one writes an object as a UTF-8 JSON
 * body with status 200.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities.Models;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Handlers
{
    using Resources = Properties.Resources;

    public class AliveHandler : IGetHandler
    {
        private readonly IUriHandler handler;
        private readonly IConnectionService connectionService;
        private readonly IProcessInfoService processInfoService;
        private readonly ISerializeService serializeService;

        public AliveHandler(IUriHandler handler, IConnectionService connectionService, IProcessInfoService processInfoService, ISerializeService serializeService)
        {
            this.handler = handler;
            this.connectionService = connectionService;
            this.processInfoService = processInfoService;
            this.serializeService = serializeService;
        }

        /// <summary>
        /// The list has one entry, so only origin-pattern enforcement runs before Get; there is no
        /// signed-caller or SID check.
        /// </summary>
        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption> { RouteOption.EvteDex };

        public async Task Get(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            // The status is set and the method returns; awaiting an already-completed task only
            // gives the async method something to await.
            response.StatusCode = (int)StatusCode.NoContent;
            logger.Info($"request uri handled, responding {response.StatusCode} [{request.Url}]");
            await Task.CompletedTask;
        }

        /// <summary>
        /// A malformed SID string makes the SecurityIdentifier constructor throw; that is caught
        /// and logged, so the method answers false instead of propagating. A valid SID that is not
        /// the anonymous one also yields false.
        /// </summary>
        [System.Runtime.Versioning.SupportedOSPlatform("windows10.0.15063")]
        private bool checkForAnonymousSid(string sid)
        {
            try
            {
                var securityID = new SecurityIdentifier(sid);
                return securityID.IsWellKnown(WellKnownSidType.AnonymousSid);
            } catch (Exception e)
            {
                logger.Warn("Failed check for anonymous SID", e);
            }
            return false;
        }

        /// <summary>
        /// Serializes through the injected service, encodes as UTF-8, then sets 200 before writing
        /// the bytes with a JSON content type.
        /// </summary>
        private void writeJsonResponse(IHttpListenerResponse response, AliveResponse aliveResponse)
        {
            string json = serializeService.WriteObjectToString(aliveResponse);
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            response.StatusCode = (int)StatusCode.Ok;
            response.SetBody("application/json", bytes);
        }
        private static ILog logger = LogManager.GetLogger<SecureReportHandler>();
    }
}
