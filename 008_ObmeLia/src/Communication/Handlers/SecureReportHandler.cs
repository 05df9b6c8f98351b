/*
 * Handles a POST health report. It looks up the caller process from the TCP endpoint ports and
 * copies up to nine values out of Params: label, version, name, owner, file path, user SID and
 * three lookup timings. It then parses the JSON body into a HealthReportCommand and sets those
 * values, the effective origin and the URL scheme on it before handing it to the URI handler. A
 * missing key yields null plus a warning rather than ending the lookup. Body errors and a false
 * handler result both produce a 400.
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

    public class SecureReportHandler : PostJsonDataHandler, IPostHandler
    {
        private readonly IUriHandler handler;
        private readonly IConnectionService connectionService;
        private readonly IProcessInfoService processInfoService;
        private readonly IProcessService processService;

        public SecureReportHandler(IUriHandler handler, IConnectionService connectionService, IProcessInfoService processInfoService, IProcessService processService)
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
            string browser_process_owner = null;
            string browser_filename = null;
            string browser_process_user_sid = null;
            string browser_process_timing = null;
            string browser_process_info_timing = null;
            string browser_process_user_sid_timing = null;
            // Both ports must be positive for the connection lookup; otherwise every browser value
            // stays null.
            if (sourcePort > 0 && destPort > 0)
            {
                try
                {
                    SourceProcessInfo info = new SourceProcessInfo(connectionService, processInfoService, processService, sourcePort, destPort);
                    Dictionary<string, string> d = info.Params;
                    // Unlike direct indexing, the helper returns null for an absent key. A caller
                    // with no version therefore still gets its name, owner and timings filled in.
                    browser_label = TryGetBrowserProperty(d, "browser_label");
                    browser_version = TryGetBrowserProperty(d, "browser_version");
                    browser_process_name = TryGetBrowserProperty(d, "browser_process_name");
                    browser_process_owner = TryGetBrowserProperty(d, "browser_process_owner");
                    // Params stores the file path under process_file_name, without the browser_
                    // prefix the other keys carry.
                    browser_filename = TryGetBrowserProperty(d, "process_file_name");
                    browser_process_user_sid = TryGetBrowserProperty(d, "browser_process_user_sid");
                    // Timings arrive as strings produced by double.ToString on the millisecond
                    // values measured in SourceProcessInfo.
                    browser_process_timing = TryGetBrowserProperty(d, "browser_process_timing");
                    browser_process_info_timing = TryGetBrowserProperty(d, "browser_process_info_timing");
                    browser_process_user_sid_timing = TryGetBrowserProperty(d, "browser_process_user_sid_timing");
                }
                catch (Exception e)
                {
                    logger.Error("Failed to retrieve calling process information. Message: " + e.Message, e);
                }            
            }
            string origin = WebUtilities.GetEffectiveRequestOrigin(request, logger);
            HealthReportCommand command;
            try
            {
                command = this.GetPostDataJsonFromRequest<HealthReportCommand>(request);
                command.BrowserLabel = browser_label;
                command.BrowserVersion = browser_version;
                command.BrowserProcessName = browser_process_name;
                command.BrowserProcessOwner = browser_process_owner;
                command.BrowserFilename = browser_filename;
                command.BrowserProcessUserSid = browser_process_user_sid;
                command.BrowserProcessLookupTiming = browser_process_timing;
                command.BrowserProcessInfoLookupTiming = browser_process_info_timing;
                command.BrowserProcessUserSidLookupTiming = browser_process_user_sid_timing;
                command.HttpOrigin = origin;
                // The URL scheme, such as "http" or "https", is converted inside the try block, so
                // any exception from FromString is also reported as 400.
                command.CommunicationScheme = CommunicationScheme.FromString(request.Url.Scheme);
            }
            catch (Exception e)
            {
                throw new System.Net.HttpListenerException((int)StatusCode.BadRequest, "unable to extract health report post data: " + e.Message);
            }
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

        /// <summary>
        /// Returns null and logs a warning for each missing key. When Params is empty because the
        /// caller had no resolvable name, all nine lookups warn.
        /// </summary>
        private string TryGetBrowserProperty(Dictionary<string, string> browserInfo, string property)
        {
            if (!browserInfo.ContainsKey(property))
            {
                logger.Warn("Failed to get property of the calling process: " + property);
                return null;
            }
            return browserInfo[property];
        }
        private static ILog logger = LogManager.GetLogger<SecureReportHandler>();
    }
}
