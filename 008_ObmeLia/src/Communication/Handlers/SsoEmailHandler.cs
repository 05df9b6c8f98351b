/*
 * Serves a GET that looks up the SSO user email for an application key carried in the request URL.
 * The URL is parsed into a command, and only an SsoEmailCommand with a non-null AKey goes on. The
 * configuration service must then report desktop sessions as enabled and return email data for
 * that key. The data is serialized, encoded as UTF-8 and sent as a 200 JSON body. Each failed
 * check instead throws an HttpListenerException carrying 400 or 404.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ObmeLia.Command;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.DesktopSessions;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Handlers
{
    public class SsoEmailHandler : IGetHandler
    {
        private static ILog logger = LogManager.GetLogger<StatusHandler>();

        private readonly IUriHandler handler;
        private readonly IConfigurationService configurationService;
        private readonly ISerializeService serializeService;

        /// <summary>
        /// This route carries both EvteDex and CallerUidMatch, and a new list is built on each
        /// read.
        /// </summary>
        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption> {RouteOption.EvteDex, RouteOption.CallerUidMatch};

        public SsoEmailHandler(IUriHandler handler, IConfigurationService configurationService,
            ISerializeService serializeService)
        {
            this.handler = handler;
            this.configurationService = configurationService;
            this.serializeService = serializeService;
        }

        public async Task Get(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            var command = CommandParser.ParseUriString(request.Url);
            if (command != null && command is SsoEmailCommand ssoCommand)
            {
                if (ssoCommand.AKey == null)
                {
                    throw new HttpListenerException(400, "Missing request parameters");
                }

                // Only a result equal to true blocks the request, and the answer in that case is
                // 404.
                if (this.configurationService.IsDesktopSessionsDisabled() == true)
                {
                    throw new HttpListenerException(404, "Passport disabled");
                }

                var ssoEmailData = this.configurationService.GetSsoUserEmail(ssoCommand.AKey);
                if (ssoEmailData == null)
                {
                    throw new HttpListenerException(404, "SSO username not found");
                }

                string serialized = this.serializeService.WriteObjectToString(ssoEmailData);
                var body = Encoding.UTF8.GetBytes(serialized);

                response.StatusCode = 200;
                response.SetBody("application/json", body);
                logger.Info($"request uri handled, responding {response.StatusCode} [{request.Url}]");

                // The method has no other await, so the whole body runs synchronously and this
                // only completes the task.
                await Task.CompletedTask;
            }
            else
            {
                // Reached when the URL parses to nothing or to a command of another type.
                throw new HttpListenerException(400, "handler couldn't process the command");
            }
        }
    }
}
