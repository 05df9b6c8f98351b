/*
 * Handles a status GET by forwarding the full request URL to the URI handler. A true result gives
 * 204 and a log line; a false result becomes an HttpListenerException with status 400. Only origin
 * enforcement is listed for this route.
 */
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObmeLia.Communication.Handlers
{
    using Resources = Properties.Resources;

    public class StatusHandler : IGetHandler
    {
        private readonly IUriHandler handler;

        public StatusHandler(IUriHandler handler)
        {
            this.handler = handler;
        }

        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption> { RouteOption.EvteDex };

        public async Task Get(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            // Nothing but the URL is passed, so the handler works from the path and query alone.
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
        private static ILog logger = LogManager.GetLogger<StatusHandler>();
    }
}
