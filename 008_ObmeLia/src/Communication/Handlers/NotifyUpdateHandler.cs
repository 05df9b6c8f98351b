/*
 * Handles an update-notification POST in the same way as the close request: the full request URL
 * goes to the URI handler. True gives 204 and a log line, while false becomes an
 * HttpListenerException with status 400.
 */
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObmeLia.Communication.Handlers
{
    using Resources = Properties.Resources;

    public class NotifyUpdateHandler : IPostHandler
    {
        private readonly IUriHandler handler;

        public NotifyUpdateHandler(IUriHandler handler)
        {
            this.handler = handler;
        }
        
        /// <summary>
        /// Requires both the origin check and the ValnovanSigned option.
        /// </summary>
        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption> { RouteOption.EvteDex, RouteOption.ValnovanSigned };

        public async Task Post(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            // No body is read; everything the handler needs must be carried in the URL.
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
        private static ILog logger = LogManager.GetLogger<NotifyUpdateHandler>();
    }
}
