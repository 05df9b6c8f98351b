using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using ObmeLia.Command;
using ObmeLia.Communication;
using ObmeLia.Communication.Handlers;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;

namespace LanteLor
{
    /// <summary>
    /// The local listener that browsers and the endpoint health service talk to. It takes the
    /// first free port of its range, routes each request by its first path segment to ObmeLia's
    /// handlers and applies the handler's route options before the handler runs.
    /// </summary>
    public class HttpServer
    {
        private static readonly ILog logger = LogManager.GetLogger<HttpServer>();

        private readonly string _baseUrl;
        private readonly IList<int> _ports;
        private readonly IAuthenticodeCertificateService _authenticodeCertificateService;
        private readonly IConnectionService _connectionService;
        private readonly IProcessService _processService;
        private readonly IProcessInfoService _processInfoService;
        private HttpListener _listener;

        public IDictionary<string, IGetHandler> GetRoutes { get; } = new Dictionary<string, IGetHandler>();

        public IDictionary<string, IPostHandler> PostRoutes { get; } = new Dictionary<string, IPostHandler>();

        /// <summary>
        /// Route checks whose state the app shares between listeners (rate limits, origin nonces);
        /// the others are made by <see cref="RouteOptionMethods.Enforcement"/>.
        /// </summary>
        public IDictionary<RouteOption, IRouteOptionEnforcement> Enforcements { get; } = new Dictionary<RouteOption, IRouteOptionEnforcement>();

        public int Port { get; private set; }

        public HttpServer(IUriHandler uriHandler, string baseUrl, IList<int> ports,
            IAuthenticodeCertificateService authenticodeCertificateService, IConnectionService connectionService,
            IProcessService processService, IProcessInfoService processInfoService)
        {
            _baseUrl = baseUrl;
            _ports = ports;
            _authenticodeCertificateService = authenticodeCertificateService;
            _connectionService = connectionService;
            _processService = processService;
            _processInfoService = processInfoService;

            // Route keys are the first path segment. The same key can have both a GET and a POST
            // handler, as the health report does.
            GetRoutes["alive"] = new AliveHandler(uriHandler, connectionService, processInfoService, new SerializeService());
            GetRoutes[CommandParser.HealthReportAction] = new ReportHandler(uriHandler, connectionService, processInfoService, processService);
            PostRoutes[CommandParser.HealthReportAction] = new SecureReportHandler(uriHandler, connectionService, processInfoService, processService);
            GetRoutes[CommandParser.StatusAction] = new StatusHandler(uriHandler);
            PostRoutes[CommandParser.CloseAppAction] = new CloseAppHandler(uriHandler);
            PostRoutes[CommandParser.NotifyUpdateAction] = new NotifyUpdateHandler(uriHandler);
            PostRoutes[CommandParser.CalriLiaAlertAction] = new CalriLiaHandler(uriHandler);
            PostRoutes[CommandParser.RegisterAction] = new RegisterHandler(uriHandler, connectionService, processInfoService, processService);
            PostRoutes[CommandParser.BluetoothAdvertisementAction] = new BluetoothAdvertisementHandler(uriHandler);
            PostRoutes[CommandParser.AuthenticatorTimeoutAction] = new AuthenticatorTimeoutHandler(uriHandler);
        }

        /// <summary>
        /// Listens on the first port of the range that is free; throws when none is.
        /// </summary>
        public void Start()
        {
            // Ports are tried in list order. A listener that fails to start is closed, and Port is
            // set only on success.
            foreach (var port in _ports)
            {
                var listener = new HttpListener();
                listener.Prefixes.Add($"{_baseUrl}:{port}/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException ex)
                {
                    logger.Warn($"Port {port} is not available for {_baseUrl}: {ex.Message}");
                    listener.Close();
                    continue;
                }

                _listener = listener;
                Port = port;
                logger.Info($"Listening on {_baseUrl}:{port}");
                // The accept loop runs in the background, and Start returns once listening.
                _ = AcceptRequestsAsync(listener);
                return;
            }

            // This is also reached when the port list is empty.
            throw new InvalidOperationException($"No port of the range is free for {_baseUrl}");
        }

        public void Stop()
        {
            // Closing the listener makes the pending GetContextAsync throw, which ends the accept
            // loop.
            _listener?.Close();
            _listener = null;
        }

        private async Task AcceptRequestsAsync(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    // Stop closes the listener while a request is awaited.
                    return;
                }

                // Each request runs on the thread pool, so a slow handler does not block
                // accepting. Handlers can therefore run concurrently.
                _ = Task.Run(() => HandleRequestAsync(context));
            }
        }

        private async Task HandleRequestAsync(HttpListenerContext context)
        {
            var request = new HttpListenerRequestAdapter(context.Request);
            var response = new HttpListenerResponseAdapter(context.Response);
            string method = context.Request.HttpMethod;
            try
            {
                // A missing route becomes the empty key, which gets 404 unless that key is
                // registered.
                string route = request.Url.GetRoute() ?? string.Empty;
                GetRoutes.TryGetValue(route, out IGetHandler getHandler);
                PostRoutes.TryGetValue(route, out IPostHandler postHandler);

                // OPTIONS (the CORS preflight) uses the POST handler's route options when there is
                // one, otherwise the GET handler's. Other methods get 404.
                IHandler handler = method == "GET" ? getHandler
                    : method == "POST" ? postHandler
                    : method == "OPTIONS" ? (IHandler)postHandler ?? getHandler
                    : null;
                if (handler == null)
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }

                // Checks run in order, and one stops the request only by throwing. An
                // HttpListenerException sets its ErrorCode as the status.
                foreach (var routeOption in handler.RouteOptions)
                {
                    await GetEnforcement(routeOption).Enforce(request, response);
                }

                // OPTIONS is answered with 204 after the checks, and no handler runs.
                if (method == "OPTIONS")
                {
                    response.StatusCode = (int)HttpStatusCode.NoContent;
                }
                else if (method == "GET")
                {
                    await getHandler.Get(request, response);
                }
                else
                {
                    // Only POST reaches this, since other methods have no handler and have already
                    // returned.
                    await postHandler.Post(request, response);
                }
            }
            catch (HttpListenerException ex)
            {
                logger.Error($"Invalid request, responding with {ex.ErrorCode} [{request.Url}]: {ex.Message}");
                response.StatusCode = ex.ErrorCode;
            }
            catch (Exception ex)
            {
                logger.Error($"Request failed [{request.Url}]", ex);
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            finally
            {
                // The response is closed on every path, including the 404 return.
                context.Response.Close();
            }
        }

        private IRouteOptionEnforcement GetEnforcement(RouteOption routeOption)
        {
            // A shared enforcement is used when registered. Otherwise a new one is made for each
            // request.
            return Enforcements.TryGetValue(routeOption, out var enforcement)
                ? enforcement
                : routeOption.Enforcement(_authenticodeCertificateService, _connectionService, _processInfoService, _processService);
        }
    }
}
