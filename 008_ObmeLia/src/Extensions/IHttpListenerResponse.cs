/*
 * Response contract: settable status and headers; body set with its content type.
 */
using System.Net;

namespace ObmeLia.Extensions
{
    public interface IHttpListenerResponse
    {
        int StatusCode { get; set; }
        WebHeaderCollection Headers { get; set; }

        void SetBody(string contentType, byte[] body);
    }
}
