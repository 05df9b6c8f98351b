/*
 * Restricts an HTTP route to callers whose executable passes an Authenticode publisher check. Each
 * Enforce overload picks ports and builds a SourceProcessInfo through the overridable factory to
 * find the calling process. It disposes that object after CheckSignature runs. Rejection is
 * signalled by throwing HttpListenerException with 403 or 500 instead of returning a result, and
 * the request body is never needed.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.RouteOptions
{
    public class ValnovanSignedEnforcement : IRouteOptionEnforcement
    {
        private static ILog logger = LogManager.GetLogger<ValnovanSignedEnforcement>();

        private readonly IAuthenticodeCertificateService authenticodeService;
        private readonly IConnectionService connectionService;
        private readonly IProcessInfoService processInfoService;
        private readonly IProcessService processService;

        public bool RequiresRequestBody
        {
            get
            {
                return false;
            }
        }

        public ValnovanSignedEnforcement(
            IAuthenticodeCertificateService authenticodeService,
            IConnectionService connectionService,
            IProcessInfoService processInfoService,
            IProcessService processService)
        {
            this.authenticodeService = authenticodeService;
            this.connectionService = connectionService;
            this.processInfoService = processInfoService;
            this.processService = processService;
        }

        /// <summary>
        /// The remote port is the source and the local port is the destination. If either is zero
        /// or below, no process lookup is tried and the request is refused with 403.
        /// </summary>
        public Task Enforce(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            int sourcePort = request.RemoteEndPoint.Port;
            int destPort = request.LocalEndPoint.Port;

            if (sourcePort > 0 && destPort > 0)
            {
                // The using block disposes the lookup once the check finishes, including when
                // CheckSignature throws.
                using (SourceProcessInfo spi = CreateSourceProcessInfo(connectionService, processInfoService, processService, sourcePort, destPort))
                {
                    CheckSignature(spi);
                }

                return Task.CompletedTask;
            }

            throw new HttpListenerException((int)HttpStatusCode.Forbidden, "Unable to locate source process to validate signature");
        }

        /// <summary>
        /// Only the URI's port is known here, so it is passed as the source port with destination
        /// 0. A URI without an explicit port yields the scheme default, for example 80 for http,
        /// while an unknown scheme gives -1 and is refused.
        /// </summary>
        public void Enforce(Uri requestUri)
        {
            int destPort = requestUri.Port;

            if (destPort > 0)
            {
                using (SourceProcessInfo spi = CreateSourceProcessInfo(connectionService, processInfoService, processService, destPort, 0))
                {
                    CheckSignature(spi);
                }

                return;
            }

            throw new HttpListenerException((int)HttpStatusCode.Forbidden, "Unable to locate source process to validate signature");
        }

        /// <summary>
        /// A missing service is treated as a server fault (500). An empty executable path or a
        /// failed publisher check is treated as forbidden (403).
        /// </summary>
        private void CheckSignature(SourceProcessInfo spi)
        {
            if (authenticodeService == null)
            {
                throw new HttpListenerException((int)HttpStatusCode.InternalServerError, "Cannot find the authenticode service");
            }

            string filePath = processService.GetFilePathFromProcess(spi.CallingProcess);
            if (string.IsNullOrEmpty(filePath))
            {
                throw new HttpListenerException((int)HttpStatusCode.Forbidden, "No calling process found when checking signature validation");
            }
            else if (!authenticodeService.IsSignedByValnovanOrCalranex(filePath))
            {
                throw new HttpListenerException((int)HttpStatusCode.Forbidden, "Calling process is not signed by Fabrikam");
            }
        }

        /// <summary>
        /// This method is virtual so a subclass can substitute the process lookup. Omitted ports
        /// default to 0.
        /// </summary>
        public virtual SourceProcessInfo CreateSourceProcessInfo(
            IConnectionService connectionService,
            IProcessInfoService processInfoService,
            IProcessService processService,
            int sourcePort = 0,
            int destPort = 0)
        {
            return new SourceProcessInfo(connectionService, processInfoService, processService, sourcePort, destPort);
        }
    }
}
