using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace ObmeLia.Extensions
{
    public class HttpListenerRequestAdapter : IHttpListenerRequest
    {
        private readonly HttpListenerRequest _request;
        private readonly byte[] _body;

        public HttpListenerRequestAdapter(HttpListenerRequest request)
        {
            _request = request;
            // The body is read once up front, so a route check and the handler can each read it.
            using (var body = new MemoryStream())
            {
                if (request.HasEntityBody)
                {
                    request.InputStream.CopyTo(body);
                }
                _body = body.ToArray();
            }
        }

        public Uri Url => _request.Url;

        public NameValueCollection QueryString => _request.QueryString;

        public IPEndPoint RemoteEndPoint => _request.RemoteEndPoint;

        public IPEndPoint LocalEndPoint => _request.LocalEndPoint;

        public string ContentType => _request.ContentType;

        public Encoding ContentEncoding => _request.ContentEncoding;

        /// <summary>
        /// A new stream over the whole body on each read.
        /// </summary>
        public Stream InputStream => new MemoryStream(_body, false);

        public NameValueCollection Headers => _request.Headers;
    }
}
