/*
 * Read-only view of an incoming HTTP request: URL and query string, local and remote endpoints,
 * headers, and the body stream with its content type and encoding.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace ObmeLia.Extensions
{
    public interface IHttpListenerRequest
    {
        Uri Url { get; }
        NameValueCollection QueryString { get; }
        IPEndPoint RemoteEndPoint { get; }
        IPEndPoint LocalEndPoint { get; }

        string ContentType { get; }
        Encoding ContentEncoding { get; }
        Stream InputStream { get; }
        NameValueCollection Headers { get; }
    }
}
