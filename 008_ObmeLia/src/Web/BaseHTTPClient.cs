using System.Net.Http;
using System.Text;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;

namespace ObmeLia.Web
{
    /// <summary>
    /// The JSON HTTP client the services are reached with. Before each request the URI must pass
    /// <see cref="CheckUriValidity"/> and, when given, the rate limit; with
    /// <see cref="EnforceValnovanSignedCheck"/> the process serving the URI's port must also be
    /// signed by Valnovan.
    /// </summary>
    public abstract class BaseHTTPClient : IBaseHTTPClient
    {
        private readonly ISerializeService _serializeService;
        private readonly IAuthenticodeCertificateService _authenticodeCertificateService;
        private readonly IConnectionService _connectionService;
        private readonly IProcessInfoService _processInfoService;
        private readonly IProcessService _processService;
        private readonly RateLimitEnforcement _rateLimitEnforcement;

        protected BaseHTTPClient(ISerializeService serializeService,
            IAuthenticodeCertificateService authenticodeCertificateService, IConnectionService connectionService,
            IProcessInfoService processInfoService, IProcessService processService,
            RateLimitEnforcement rateLimitEnforcement = null)
        {
            _serializeService = serializeService;
            _authenticodeCertificateService = authenticodeCertificateService;
            _connectionService = connectionService;
            _processInfoService = processInfoService;
            _processService = processService;
            _rateLimitEnforcement = rateLimitEnforcement;
        }

        /// <summary>
        /// Subclasses must set this before any request. Otherwise a request throws after the URI
        /// checks pass.
        /// </summary>
        public HttpClient HttpClient { get; protected set; }

        public bool EnforceValnovanSignedCheck { get; protected set; }

        public abstract bool CheckUriValidity(Uri requestUri);

        /// <summary>
        /// The caller must dispose the returned response.
        /// </summary>
        public async Task<HttpResponseMessage> PostJson<T>(Uri requestUri, T payload, CancellationToken token = default)
        {
            EnforceRequestAllowed(requestUri);
            using var content = new StringContent(_serializeService.WriteObjectToString(payload), Encoding.UTF8, "application/json");
            return await HttpClient.PostAsync(requestUri, content, token);
        }

        public async Task<T> GetJson<T>(Uri requestUri, CancellationToken? token = null) where T : class
        {
            EnforceRequestAllowed(requestUri);
            // The response is disposed here, after its body has been read in full.
            using var response = await HttpClient.GetAsync(requestUri, token ?? CancellationToken.None);
            if (!response.IsSuccessStatusCode)
            {
                // Failure yields null rather than an exception, unlike DownloadFile.
                return null;
            }
            return _serializeService.ReadObjectFromBytes<T>(await response.Content.ReadAsByteArrayAsync());
        }

        /// <summary>
        /// An empty POST on behalf of the given origin; true when the service accepted it.
        /// </summary>
        public async Task<bool> Post(Uri requestUri, string origin, CancellationToken token)
        {
            EnforceRequestAllowed(requestUri);
            using var request = new HttpRequestMessage(HttpMethod.Post, requestUri);
            request.Headers.Add("Origin", origin);
            using var response = await HttpClient.SendAsync(request, token);
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// The caller must dispose the returned response.
        /// </summary>
        public Task<HttpResponseMessage> Get(Uri requestUri)
        {
            EnforceRequestAllowed(requestUri);
            return HttpClient.GetAsync(requestUri);
        }

        public async Task DownloadFile(Uri requestUri, Stream targetStream, CancellationToken token)
        {
            EnforceRequestAllowed(requestUri);
            // ResponseHeadersRead streams the body into targetStream without buffering the whole
            // file. A non-success status throws before anything is written.
            using var response = await HttpClient.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, token);
            response.EnsureSuccessStatusCode();
            await response.Content.CopyToAsync(targetStream, token);
        }

        /// <summary>
        /// The order is: URI check, then rate limit, then signature check. A rejected URI never
        /// reaches the rate limit, and any failing check throws before the request is sent.
        /// </summary>
        private void EnforceRequestAllowed(Uri requestUri)
        {
            if (!CheckUriValidity(requestUri))
            {
                throw new ArgumentException("Request uri is not allowed: " + requestUri);
            }
            // No rate limit applies when none was given to the constructor.
            _rateLimitEnforcement?.Enforce(requestUri);
            if (EnforceValnovanSignedCheck)
            {
                // A new enforcement object is built for each request, so nothing from an earlier
                // check is reused.
                new ValnovanSignedEnforcement(_authenticodeCertificateService, _connectionService, _processInfoService,
                    _processService).Enforce(requestUri);
            }
        }
    }
}
