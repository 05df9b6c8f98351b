/*
 * Answers a GET by asking the update service for the available version and sending it back as a
 * UTF-8 JSON body with status 200. The route options list the checks the route applies to this
 * endpoint, including rate limiting. If the service throws, the exception is logged and reported,
 * and the request fails with a 400 carrying a fixed message.
 */
using ObmeLia.Communication.Models;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace ObmeLia.Communication.Handlers
{
    public class AvailableAppUpdateHandler : IGetHandler
    {
        private static readonly ILog _logger = LogManager.GetLogger<CloseAppHandler>();
        private readonly IAvailableAppUpdateService _availableAppUpdateService;
        private readonly ISerializeService _serializeService;

        public AvailableAppUpdateHandler(IAvailableAppUpdateService availableAppUpdateService, ISerializeService serializeService)
        {
            _availableAppUpdateService = availableAppUpdateService;
            _serializeService = serializeService;
        }

        /// <summary>
        /// A new list is built each time this property is read, so callers cannot change what later
        /// reads return.
        /// </summary>
        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption>() { RouteOption.RateLimited, RouteOption.EvteDex, RouteOption.ValnovanSigned};

        /// <summary>
        /// All the work is synchronous, so a completed task is returned rather than using async.
        /// </summary>
        public Task Get(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            try
            {
                var updateAvailable = _availableAppUpdateService.GetUpdateVersion();
                writeJsonResponse(response, updateAvailable);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _logger.ErrorAndReport("Failed to retrieve available update", ex);
                // The client only gets the generic message, and the original exception reaches
                // only the log and report.
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, "handler couldn\'t process the command");
            }
        }

        /// <summary>
        /// A null version still produces a 200 response, with AvailableUpdate set to null;
        /// otherwise Version.ToString gives a form such as "1.2.3".
        /// </summary>
        private void writeJsonResponse(IHttpListenerResponse response, Version availableUpdateVersion)
        {
            var availableUpdateResponse = new AvailableUpdateResponse
            {
                AvailableUpdate = availableUpdateVersion?.ToString()
            };

            var stringValue = _serializeService.WriteObjectToString(availableUpdateResponse);
            var byteArray = Encoding.UTF8.GetBytes(stringValue);

            response.StatusCode = (int)HttpStatusCode.OK;
            response.SetBody("application/json", byteArray);
        }
    }
}
