using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using ObmeLia.Command;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Handlers
{
    /// <summary>
    /// Takes an MFA request for one of this device's desktop authenticator keys and hands it to
    /// the app to show: 204 when it is taken, 400 when the body is not a request, 404 when none
    /// of the request's keys is this device's.
    /// </summary>
    public class MfaRequestHandler : IPostHandler
    {
        private static readonly ILog _logger = LogManager.GetLogger<MfaRequestHandler>();
        private readonly IUriHandler _handler;
        private readonly IDesktopAuthenticatorService _desktopAuthenticatorService;

        public MfaRequestHandler(IUriHandler handler, IDesktopAuthenticatorService desktopAuthenticatorService)
        {
            _handler = handler;
            _desktopAuthenticatorService = desktopAuthenticatorService;
        }

        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption>() { RouteOption.RateLimited, RouteOption.EvteDex, RouteOption.OriginNonce };

        public async Task Post(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            MfaRequestCommand command;
            try
            {
                if (!request.ContentType.Contains("application/json"))
                {
                    throw new ArgumentException("handler requires a JSON content-type");
                }
                command = new SerializeService().ReadObjectFromStream<MfaRequestCommand>(request.InputStream);
                CommandParser.AssertCommandValid(command);
            }
            catch (Exception e)
            {
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, $"unable to extract {nameof(MfaRequestCommand)} from post data: {e.Message}");
            }

            var desktopAuthenticatorKey = await _desktopAuthenticatorService.RetrieveMatchingDesktopAuthenticatorKey(
                command.AccountKey, command.UserKey, command.DesktopAuthenticatorKeys);
            if (desktopAuthenticatorKey == null)
            {
                throw new HttpListenerException((int)HttpStatusCode.NotFound, "no desktop authenticator of this device is asked");
            }

            // Biometric requests are answered with Windows Hello; its key is added with the answer
            // when this device has none yet.
            var needsWindowsHelloKey = command.BiometricsRequired
                && !await _desktopAuthenticatorService.HasWindowsHelloSigningKey(command.AccountKey, command.UserKey);
            var mfaData = new AuthenticatorMfaData(command, desktopAuthenticatorKey, command.BiometricsRequired, needsWindowsHelloKey);

            if (!await _handler.HandleCommand(new PerformMfaCommand(mfaData)))
            {
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, "handler couldn't process the command");
            }

            response.StatusCode = (int)HttpStatusCode.NoContent;
            _logger.Info($"request uri handled, responding {response.StatusCode} [{request.Url}]");
        }
    }
}
