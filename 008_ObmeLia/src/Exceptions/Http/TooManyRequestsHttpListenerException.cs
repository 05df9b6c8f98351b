/*
 * Represents an HTTP 429 rejection as an HttpListenerException with error code 429 and a fixed
 * message.
 */
using System.Net;

namespace ObmeLia.Exceptions.Http
{
    public class TooManyRequestsHttpListenerException : HttpListenerException
    {
        public TooManyRequestsHttpListenerException() : base(429, "Too many requests")
        {
        }
    }
}
