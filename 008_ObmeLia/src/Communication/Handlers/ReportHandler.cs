/*
 * Handles a GET report. When both endpoint ports are known, it collects details about the calling
 * process into a string dictionary, then adds the effective origin under http_origin. It strips
 * two query parameters from the URL and gives the trimmed URL plus the dictionary to the URI
 * handler. A true result gives 204; a false result becomes an HttpListenerException with status
 * 400.
 */
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObmeLia.Communication.Handlers
{
    using Resources = Properties.Resources;

    public class ReportHandler : IGetHandler
    {
        private readonly IUriHandler handler;
        private readonly IConnectionService connectionService;
        private readonly IProcessInfoService processInfoService;
        private readonly IProcessService processService;

        public ReportHandler(IUriHandler handler, IConnectionService connectionService, IProcessInfoService processInfoService, IProcessService processService)
        {
            this.handler = handler;
            this.connectionService = connectionService;
            this.processInfoService = processInfoService;
            this.processService = processService;
        }

        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption> { RouteOption.EvteDex };

        public async Task Get(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            int sourcePort = request.RemoteEndPoint.Port;
            int destPort = request.LocalEndPoint.Port;

            // If the lookup is skipped or throws, dict stays the empty one created above, so the
            // handler still receives at least http_origin.
            if (sourcePort > 0 && destPort > 0)
            {
                try
                {
                    SourceProcessInfo info = new SourceProcessInfo(connectionService, processInfoService, processService, sourcePort, destPort);
                    // Params builds a new dictionary on each get, so adding http_origin below does
                    // not touch the SourceProcessInfo instance.
                    dict = info.Params;
                }
                catch (Exception e)
                {
                    logger.Error("Failed to retrieve calling process information. Message: " + e.Message, e);
                }
            }            
            string origin = WebUtilities.GetEffectiveRequestOrigin(request, logger);
            // Add throws on a duplicate key, but Params never produces http_origin, so this key is
            // always new here.
            dict.Add("http_origin", origin);

            var sensitiveKeys = new string[] { "akey", "ukey" };
            // akey and ukey are stripped from the URL passed to the handler and from the log line
            // below.
            Uri requestUri = request.Url.DropQueryParameters(sensitiveKeys);
            // The handler sees the trimmed URI together with the process details and origin; the
            // two sensitive parameters never reach it.
            bool handled = await handler.HandleUri(requestUri, dict);
            if (handled)
            {
                response.StatusCode = (int)StatusCode.NoContent;
                logger.Info($"request uri handled, responding {response.StatusCode} [{requestUri}]");
            }
            else
            {
                throw new System.Net.HttpListenerException((int)StatusCode.BadRequest, "handler couldn't process the command");
            }

        }

        private static ILog logger = LogManager.GetLogger<ReportHandler>();
    }
}
