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
    /// <summary>
    /// Hands the posted EnrollAuthenticatorKeypairCommand to the app: 204 when it is taken, 400 otherwise.
    /// </summary>
    public class EnrollAuthenticatorKeypairHandler : PostJsonDataHandler, IPostHandler
    {
        private static ILog _logger = LogManager.GetLogger<EnrollAuthenticatorKeypairHandler>();
        private readonly IUriHandler _handler;

        public EnrollAuthenticatorKeypairHandler(IUriHandler handler)
        {
            _handler = handler;
        }

        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption>() { RouteOption.RateLimited, RouteOption.EvteDex };

        public async Task Post(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            EnrollAuthenticatorKeypairCommand command;
            try
            {
                command = GetPostDataJsonFromRequest<EnrollAuthenticatorKeypairCommand>(request);
            }
            catch (Exception e)
            {
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, $"unable to extract {nameof(EnrollAuthenticatorKeypairCommand)} from post data: {e.Message}");
            }

            if (!await _handler.HandleCommand(command))
            {
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, "handler couldn't process the command");
            }

            response.StatusCode = (int)HttpStatusCode.NoContent;
            _logger.Info($"request uri handled, responding {response.StatusCode} [{request.Url}]");
        }
    }
}
