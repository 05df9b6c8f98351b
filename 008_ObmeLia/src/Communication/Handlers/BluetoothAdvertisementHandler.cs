/*
 * Handles a POST whose JSON body is read as a BluetoothAdvertisementCommand and passed to the
 * shared IUriHandler. If the handler reports the command as processed, the reply is an empty 204.
 * If it does not, an HttpListenerException with status 400 is thrown.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using ObmeLia.Command;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Extensions;
using ObmeLia.Logging;

namespace ObmeLia.Communication.Handlers
{
    public class BluetoothAdvertisementHandler : PostJsonDataHandler, IPostHandler
    {
        private static ILog logger = LogManager.GetLogger<BluetoothAdvertisementHandler>();

        private readonly IUriHandler handler;

        public BluetoothAdvertisementHandler(IUriHandler handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// A new list is built on each read, and this route carries only the EvteDex option.
        /// </summary>
        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption>
        {
            RouteOption.EvteDex,
        };

        public async Task Post(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            var bluetoothAdvertisementCommand = GetPostDataJsonFromRequest<BluetoothAdvertisementCommand>(request);

            var isCommandProcessed = await handler.HandleCommand(bluetoothAdvertisementCommand);
            if (isCommandProcessed)
            {
                response.StatusCode = 204;
                logger.Info($"request uri handled, responding {response.StatusCode} [{request.Url}]");
            }
            else
            {
                throw new HttpListenerException(400, "handler couldn't process the command");
            }
        }
    }
}
