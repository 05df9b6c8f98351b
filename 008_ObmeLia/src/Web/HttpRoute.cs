/*
 * Pairs a route name and HTTP method with the IHandler that serves it.
 */
using ObmeLia.Communication.Handlers;

namespace ObmeLia.Web
{
    public class HttpRoute
    {
        public string RouteName { get; set; }
        public IHandler Handler { get; set; }
        public string HttpMethod { get; set; }
    }
}
