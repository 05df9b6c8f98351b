/*
 * Copies an ASP.NET Core HttpRequest into the IHttpListenerRequest shape. The URL, query string,
 * endpoints, content type, character encoding and headers are captured once in the constructor.
 * InputStream starts empty, and LoadBody must be awaited to fill it with the request body, which
 * must be seekable.
 */
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Http.Extensions;
using ObmeLia.Extensions;

namespace LanteLor.Models;

// This is necessary to convert Asp.NET into something that is interchangeable with HTTPListener
internal class AspRequestAdapter: IHttpListenerRequest
{
    private readonly HttpRequest _request;

    public Uri Url { get; private set; }

    public NameValueCollection QueryString { get; private init; }

    public IPEndPoint? RemoteEndPoint { get; private init; }

    public IPEndPoint? LocalEndPoint { get; private init; }

    public string? ContentType { get; private init; }

    public Encoding? ContentEncoding { get; private init; }

    public Stream? InputStream { get; private set; }

    public NameValueCollection Headers { get; private init; }

    public AspRequestAdapter(HttpRequest request)
    {
        // GetEncodedUrl builds the absolute URL from scheme, host, path and query.
        Url = new Uri(request.GetEncodedUrl());
        QueryString = new NameValueCollection();

        foreach (var query in request.Query)
        {
            // A key with several values is added as one comma-joined string through the implicit
            // StringValues conversion.
            QueryString.Add(query.Key, query.Value);
        }
        var context = request.HttpContext;

        // The null-forgiving operators assume connection addresses are set; a null address makes
        // the IPEndPoint constructor throw.
        RemoteEndPoint = new IPEndPoint(context.Connection.RemoteIpAddress!, context.Connection.RemotePort);
        LocalEndPoint = new IPEndPoint(context.Connection.LocalIpAddress!, context.Connection.LocalPort);
        ContentType = request.ContentType;

        // Despite the header name, Content-Encoding is treated as a character set; an unknown name
        // falls back to the default encoding.
        ContentEncoding = CharsetOrDefault(request.Headers.ContentEncoding);
        // Empty until LoadBody replaces it.
        InputStream = new MemoryStream();
        Headers = new NameValueCollection();

        foreach (var header in request.Headers)
        {
            Headers.Add(header.Key, header.Value);
        }

        _request = request;
    }

    public async Task LoadBody()
    {
        // Rewinding needs a seekable body, which the buffering middleware in Program provides; the
        // body is read as text and re-encoded with ContentEncoding, so the bytes can differ from
        // the raw bytes when the two encodings differ.
        _request.Body.Position = 0;

        using StreamReader reader = new(_request.Body, leaveOpen: true);
        string body = await reader.ReadToEndAsync();

        InputStream = new MemoryStream(ContentEncoding!.GetBytes(body));
        // Rewound again, and the reader leaves the stream open, so later readers of the request
        // still see the full body.
        _request.Body.Position = 0;
    }

    /// <summary>
    /// A null, blank or unrecognised name falls back to Encoding.Default instead of throwing.
    /// </summary>
    private static Encoding CharsetOrDefault(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return Encoding.Default;
        try { return Encoding.GetEncoding(name); }
        catch (ArgumentException) { return Encoding.Default; }
    }
}
