/*
 * Handles a registration POST. It finds the local process at the other end of the TCP connection
 * from the two endpoint ports and reads its browser label, version and process name. It then
 * parses the JSON body into a RegisterCommand through the base class, sets those values and the
 * effective origin on it, and passes the command to the URI handler. A failed process lookup is
 * logged and leaves the browser fields null. An unparsable body, or a handler that returns false,
 * becomes a 400.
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

    public class RegisterHandler : PostJsonDataHandler, IPostHandler
    {
        private readonly IUriHandler handler;
        private readonly IConnectionService connectionService;
        private readonly IProcessInfoService processInfoService;
        private readonly IProcessService processService;

        public RegisterHandler(IUriHandler handler, IConnectionService connectionService, IProcessInfoService processInfoService, IProcessService processService)
        {
            this.handler = handler;
            this.connectionService = connectionService;
            this.processInfoService = processInfoService;
            this.processService = processService;
        }

        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption> { RouteOption.EvteDex };
        public async Task Post(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            int sourcePort = request.RemoteEndPoint.Port;
            int destPort = request.LocalEndPoint.Port;
            string browser_label = null;
            string browser_version = null;
            string browser_process_name = null;

            // The connection lookup needs both ports; if either is not positive, the lookup is
            // skipped and all three browser values stay null.
            if (sourcePort > 0 && destPort > 0)
            {
                try
                {
                    SourceProcessInfo info = new SourceProcessInfo(connectionService, processInfoService, processService, sourcePort, destPort);
                    Dictionary<string, string> d = info.Params;
                    // Indexing throws KeyNotFoundException for an absent key, and the catch below
                    // logs it. Values read before the failure stay set. Example: a process with a
                    // name but no version gives a label, then throws at browser_version, so
                    // browser_process_name stays null.
                    browser_label = d["browser_label"];
                    browser_version = d["browser_version"];
                    browser_process_name = d["browser_process_name"];
                }
                catch (Exception e)
                {
                    logger.Error("Failed to retrieve calling process information. Message: " + e.Message, e);
                }
            }
            // The origin is read outside both try blocks, so it is set on the command whatever
            // happened during the process lookup.
            string origin = WebUtilities.GetEffectiveRequestOrigin(request, logger);
            RegisterCommand command;
            try
            {
                command = this.GetPostDataJsonFromRequest<RegisterCommand>(request);
                command.BrowserLabel = browser_label;
                command.BrowserVersion = browser_version;
                command.BrowserProcessName = browser_process_name;
                command.HttpOrigin = origin;
            }
            catch (Exception e)
            {
                // Deserialization, validation and property-setting failures all arrive here and
                // are reported as 400, with the inner message appended.
                throw new System.Net.HttpListenerException((int)StatusCode.BadRequest, "unable to extract registration post data: " + e.Message);
            }
            // Here the parsed command object goes to the handler, not the URL.
            bool handled = await handler.HandleCommand(command);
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
        private static ILog logger = LogManager.GetLogger<RegisterHandler>();
    }
}
