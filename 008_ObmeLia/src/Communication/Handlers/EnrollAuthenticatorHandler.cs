/*
 * Accepts a POSTed JSON enrollment command, parses it with the base class helper and normally
 * passes it on to the URI handler. When the command requires biometrics but Windows Hello is not
 * supported, the enrollment is cancelled through the authenticator service instead. A
 * HandleErrorCommand is then raised through the same URI handler. Parse failures, and a false
 * result from the handler, become a 400 through HttpListenerException.
 */
using ObmeLia.Command;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Exceptions;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace ObmeLia.Communication.Handlers
{
    public class EnrollAuthenticatorHandler : PostJsonDataHandler, IPostHandler
    {
        private readonly IUriHandler _handler;
        private readonly IDesktopAuthenticatorService _desktopAuthenticatorService;
        private static ILog _logger = LogManager.GetLogger<EnrollAuthenticatorHandler>();

        public EnrollAuthenticatorHandler(IUriHandler handler, IDesktopAuthenticatorService desktopAuthenticatorService)
        {
            _handler = handler;
            _desktopAuthenticatorService = desktopAuthenticatorService;
        }

        /*
         * This api will facilitate a service enrolling a browser for a user,
         * It will return a 204 if the data for an enrollment is valid and the request uri was handled.
         * It will return a 400 if there is an error.
         */
        public IEnumerable<RouteOption> RouteOptions => new List<RouteOption>() 
        { RouteOption.RateLimited, RouteOption.EvteDex, RouteOption.OriginNonce };

        public async Task Post(IHttpListenerRequest request, IHttpListenerResponse response)
        {
            EnrollAuthenticatorCommand command;
            try
            {
                // Any parse failure is turned into a 400 whose message includes the inner
                // exception's message.
                command = GetPostDataJsonFromRequest<EnrollAuthenticatorCommand>(request);
            }
            catch (Exception ex)
            {
                throw new HttpListenerException(
                    (int)HttpStatusCode.BadRequest,
                    $"unable to extract {nameof(EnrollAuthenticatorCommand)} from post data: {ex.Message}");
            }

            // Because of the short-circuit, the Windows Hello check is awaited only when the
            // command asks for biometrics.
            if (command.BiometricsRequired && !await _desktopAuthenticatorService.IsWindowsHelloSupported())
            {
                _logger.Warn("Windows Hello is not supported on this device");

                // The cancellation call takes EnrollmentData rather than the command, so the
                // command's fields are copied across one by one.
                var enrollmentData = new EnrollmentData()
                {
                    TransactionId = command.TransactionId,
                    RequestTraceGroup = command.RequestTraceGroup,
                    DesktopAuthenticatorKey = command.DesktopAuthenticatorKey,
                    AccountKey = command.AccountKey,
                    UserKey = command.UserKey,
                    EnrollmentUrl = command.EnrollmentUrl,
                    BiometricsRequired = command.BiometricsRequired,
                    OriginNonce = command.OriginNonce
                };

                await _desktopAuthenticatorService.CancelEnrollment(enrollmentData);
                // The result of this HandleCommand call is not checked, so the error is reported
                // through the URI handler and not through the HTTP status.
                await _handler.HandleCommand(new HandleErrorCommand() { Exception = new WindowsHelloUnsupportedException() });
                // The caller still gets 204 here, even though the enrollment was cancelled and not
                // performed.
                response.StatusCode = (int)HttpStatusCode.NoContent;
                return;
            }

            // A false result means the handler did not process the command, which is reported to
            // the caller as a 400.
            if (!await _handler.HandleCommand(command))
            {
                throw new HttpListenerException((int)HttpStatusCode.BadRequest, "handler couldn't process the command");
            }

            response.StatusCode = (int)HttpStatusCode.NoContent;
            // This is logged only on the success path, and records the final status together with
            // the request URL.
            _logger.Info($"request uri handled, responding {response.StatusCode} [{request.Url}]");
        }
    }
}
