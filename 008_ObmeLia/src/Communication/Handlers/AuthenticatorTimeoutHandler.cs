/*
 * Handles a POST whose JSON body is read as an AuthenticatorTimeoutCommand and passed to the
 * injected URI handler. It answers 204 when the command is handled, and every failure surfaces as
 * a 400 HttpListenerException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using ObmeLia.Command;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Logging;
using ObmeLia.Extensions;

namespace ObmeLia.Communication.Handlers
{
    public class AuthenticatorTimeoutHandler : PostJsonDataHandler, IPostHandler
    {
        private static ILog _logger = LogManager.GetLogger<AuthenticatorTimeoutHandler>();
        private readonly IUriHandler _handler;

        public AuthenticatorTimeoutHandler(IUriHandler handler)
        {
            _handler = handler;
        }
        /// <summary>
        /// Builds a new three-entry list on each read.
        /// </summary>
        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption>() { RouteOption.RateLimited, RouteOption.EvteDex, RouteOption.OriginNonce };
        public async Task Post(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            try
            {

                var command = GetPostDataJsonFromRequest<AuthenticatorTimeoutCommand>(request);
                // A false result becomes a 400 instead of a normal response.
                if (await _handler.HandleCommand(command))
                {
                    response.StatusCode = (int)HttpStatusCode.NoContent;
                    _logger.Info($"request uri handled, responding {response.StatusCode} [{request.Url}]");
                }
                else
                {
                    throw new HttpListenerException((int)HttpStatusCode.BadRequest, "handler couldn't process the command");
                }
            }
            catch (Exception e)
            {
                // Every exception from parsing or handling is rethrown as a new 400 whose message
                // embeds the original message, including the 400 thrown above.
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, $"unable to extract {nameof(AuthenticatorTimeoutCommand)} from post data: {e.Message}");

            }
        }
    }
}
