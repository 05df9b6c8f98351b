using System.Net.Http;

namespace ObmeLia.Web
{
    /// <summary>
    /// IBaseHTTPClient is an interface for a BaseHTTPClient which serves as the primary interface for providing an HTTPClient
    /// that is used to perform requests to VALNOVAN cloud services.
    /// </summary>
    public interface IBaseHTTPClient
    {
        /// <summary>
        /// PostJson and Get return the raw response, so callers check the status themselves.
        /// </summary>
        Task<HttpResponseMessage> PostJson<T>(Uri requestUri, T payload, CancellationToken token = default);
        /// <summary>
        /// Returns null when no object is obtained. The cancellation token is optional here.
        /// </summary>
        Task<T?> GetJson<T>(Uri requestUri, CancellationToken? token = null) where T : class;
        Task<bool> Post(Uri requestUri, string origin, CancellationToken token);
        Task<HttpResponseMessage> Get(Uri requestUri);
        Task DownloadFile(Uri requestUri, Stream targetStream, CancellationToken token);
        /// <summary>
        /// Lets callers reject a request URI before any request is sent.
        /// </summary>
        bool CheckUriValidity(Uri requestUri);
    }
}
