/*
 * Stores an HTTP response's status code, content type, body bytes and headers as settable
 * properties.
 */
using System.Net;

namespace LanteLor.Models
{
    public class AspResponseAdapter : ObmeLia.Extensions.IHttpListenerResponse
    {
        public int StatusCode { get; set; }

        public string ContentType { get; set; }

        public byte[] Body { get; set; }

        public void SetBody(string contentType, byte[] body)
        {
            this.ContentType = contentType;
            this.Body = body;
        }

        /// <summary>
        /// Starts as an empty collection, so callers can add headers without creating one first.
        /// </summary>
        public WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();
    }
}
