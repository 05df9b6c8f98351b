/*
 * Route enforcement that rejects with 403 any caller whose process runs under a different user SID
 * than the one given at construction; RouteOptionMethods supplies the current process's SID. The
 * request overload finds the caller as the process that holds the TCP connection between the two
 * endpoint ports. The URI overload finds the process listening on the URI's port. Both compare
 * SIDs by exact string and also reject when either SID is null or empty.
 */
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using System;
using System.Net;

namespace ObmeLia.Communication.RouteOptions
{
    public class CallerUidMatchEnforcement : IRouteOptionEnforcement
    {
        private readonly IConnectionService connectionService;
        private readonly IProcessInfoService processInfoService;
        /// <summary>
        /// The expected owner SID, fixed for the instance. The != test is ordinal, so SID strings
        /// that differ only in letter case do not match.
        /// </summary>
        private readonly string sid;


        public CallerUidMatchEnforcement(string sid, IConnectionService connectionService, IProcessInfoService processInfoService)
        {
            this.connectionService = connectionService;
            this.processInfoService = processInfoService;
            this.sid = sid;
        }

        public Task Enforce(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            logger.Debug("Starting sid mismatch check");
            int sourcePort = request.RemoteEndPoint.Port;
            int destPort = request.LocalEndPoint.Port;

            // The connection lookup keys on both ports. If either is not positive, the caller
            // cannot be found and the request is refused with 403, not allowed through.
            if (sourcePort <= 0 || destPort <= 0)
            {
                // require caller pids
                throw new HttpListenerException(403, "Unable to locate source process to validate calling process owner UID");
            }

            IProcess process = connectionService.GetProcessWithOpenConnection(sourcePort, destPort);
            string calleridUserSid = processInfoService.GetUserSidFromProcess(process);
            // Needed because equal empty values pass the != test: with both SIDs null,
            // calleridUserSid != sid is false, and only this flag makes the check reject.
            bool nullUserSid = string.IsNullOrEmpty(calleridUserSid) || string.IsNullOrEmpty(sid);
            if (calleridUserSid != sid || nullUserSid)
            {
                throw new HttpListenerException(403, "Calling process is not owned by OS user that owns Valnovan Desktop process");
            }
            logger.Debug("Finish sid mismatch check");
            // All work above is synchronous; the completed task only satisfies the interface.
            return Task.CompletedTask;
        }

        public void Enforce(Uri requestUri)
        {
            logger.Debug("Starting sid mismatch check");
            // The port is the one named in the URL, and it is matched against a listening socket
            // rather than a connection pair. An http URI with no explicit port reports 80, so the
            // lookup then seeks the process listening on 80.
            int sourcePort = requestUri.Port;
            if (sourcePort <= 0)
            {
                // require caller pids
                throw new HttpListenerException(403, "Unable to locate source process to validate calling process owner UID");
            }

            IProcess process = connectionService.GetProcessFromListeningPort(sourcePort);
            string calleridUserSid = processInfoService.GetUserSidFromProcess(process);
            // As in the request overload, an empty SID on either side is rejected, so two empty
            // values never count as a match.
            if (calleridUserSid != sid || string.IsNullOrEmpty(calleridUserSid) || string.IsNullOrEmpty(sid))
            {
                throw new HttpListenerException(403, "Calling process is not owned by OS user that owns Valnovan Desktop process");
            }
            logger.Debug("Finish sid mismatch check");
        }
        private static ILog logger = LogManager.GetLogger<CallerUidMatchEnforcement>();
    }
}
