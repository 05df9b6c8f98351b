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
    /// Hands a posted command of type T to the app: 204 when it is taken, 400 otherwise. Serves the
    /// desktop routes whose command needs nothing but the app (enroll_authenticator_response,
    /// enroll_authenticator_keypair, open_system_browser).
    /// </summary>
    public class CommandPostHandler<T> : PostJsonDataHandler, IPostHandler where T : IPostCommand
    {
        private static ILog _logger = LogManager.GetLogger<CommandPostHandler<T>>();
        private readonly IUriHandler _handler;

        public CommandPostHandler(IUriHandler handler, params RouteOption[] routeOptions)
        {
            _handler = handler;
            RouteOptions = routeOptions;
        }

        public IEnumerable<RouteOption> RouteOptions { get; }

        public async Task Post(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            T command;
            try
            {
                command = GetPostDataJsonFromRequest<T>(request);
            }
            catch (Exception e)
            {
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, $"unable to extract {typeof(T).Name} from post data: {e.Message}");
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
