/*
 * Handles a POST by reading its JSON body into an SseRegisterCommand and passing it to the
 * injected IUriHandler. A handled command gets 204 No Content; a body that can't be read, or a
 * command the handler rejects, ends in an HttpListenerException with status 400.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Command;

namespace ObmeLia.Communication.Handlers {
	public class SseRegisterHandler : PostJsonDataHandler, IPostHandler {
		private static ILog logger = LogManager.GetLogger<SseRegisterHandler>();

		private readonly IUriHandler handler;

		public SseRegisterHandler(IUriHandler handler) {
			this.handler = handler;
		}

		/// <summary>
		/// A new empty list on each access, so this handler declares no route options.
		/// </summary>
		public IEnumerable<RouteOption> RouteOptions => new List<RouteOption>();

		public async Task Post(IHttpListenerRequest request, IHttpListenerResponse response) {
			SseRegisterCommand command;
			try {
				command = GetPostDataJsonFromRequest<SseRegisterCommand>(request);
			} catch (Exception e) {
				// Any parsing exception becomes a 400 that keeps only the original message text.
				throw new HttpListenerException(400, "unable to extract sse registration post data: " + e.Message);
			}
			bool handled = await this.handler.HandleCommand(command);
			if (handled) {
				response.StatusCode = 204; // No Content
				logger.Info($"request uri handled, responding {response.StatusCode} [{request.Url}]");
			} else {
				throw new HttpListenerException(400, "handler couldn't process the command");
			}
		}
	}
}
