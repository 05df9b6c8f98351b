/*
 * Wraps an HttpListenerResponse behind IHttpListenerResponse, passing status code and headers
 * straight through to the wrapped response.
 */
using System.Net;


namespace ObmeLia.Extensions
{
    public class HttpListenerResponseAdapter : IHttpListenerResponse
    {
        private HttpListenerResponse _response;

        public HttpListenerResponseAdapter(HttpListenerResponse response) {
            _response = response;
        }

        public int StatusCode
        {
            get { return _response.StatusCode; }
            set { _response.StatusCode = value; }
        }

        public WebHeaderCollection Headers
        {
            get { return _response.Headers; }
            set { _response.Headers = value; }
        }

        public void SetBody(string contentType, byte[] body)
        {
            _response.ContentType = contentType;
            // The length comes from the byte count, since HttpListener requires the declared
            // length to equal the bytes written.
            _response.ContentLength64 = body.Length;
            _response.OutputStream.Write(body, 0, body.Length);
            // Closing the output stream completes the response, so SetBody writes nothing more
            // after this.
            _response.OutputStream.Close();
        }
    }
}
