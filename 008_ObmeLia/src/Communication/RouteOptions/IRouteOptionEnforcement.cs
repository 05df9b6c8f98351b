/*
 * Applies route option checks either to a full HTTP request and response or to a bare request URI.
 */
using System;
using ObmeLia.Extensions;

namespace ObmeLia.Communication.RouteOptions
{
    public interface IRouteOptionEnforcement
    {
        Task Enforce(IHttpListenerRequest request, IHttpListenerResponse response);
        void Enforce(Uri requestUri);
    }
}
