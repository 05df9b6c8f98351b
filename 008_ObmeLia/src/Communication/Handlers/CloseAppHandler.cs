/*
 * Handles a POST that passes the full request URL to the URI handler. A true result gives 204 and
 * a log line; a false result becomes an HttpListenerException carrying 400, so the caller sees a
 * bad request rather than silence.
 */
using ObmeLia.Command;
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

    public class CloseAppHandler : IPostHandler
    {
        private readonly IUriHandler handler;

        public CloseAppHandler(IUriHandler handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Requires both the origin check and the ValnovanSigned option.
        /// </summary>
        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption> { RouteOption.EvteDex, RouteOption.ValnovanSigned };

        public async Task Post(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            // The URL goes through whole, path and query included, so the handler decides from it
            // what command is meant.
            bool handled = await handler.HandleUri(request.Url);
            if (handled)
            {
                response.StatusCode = (int)StatusCode.NoContent;
                logger.Info($"request uri handled, responding {response.StatusCode} [{request.Url}]");
            }
            else
            {
                throw new System.Net.HttpListenerException((int)StatusCode.BadRequest, "handler couldn't process the command");
            }
        }
        private static ILog logger = LogManager.GetLogger<CloseAppHandler>();
    }
}
