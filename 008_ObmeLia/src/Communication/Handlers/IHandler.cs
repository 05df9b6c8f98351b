/*
 * Base handler contract: each handler declares the route options attached to its route.
 */
using System.Collections.Generic;

namespace ObmeLia.Communication.Handlers
{
    public interface IHandler
    {
        IEnumerable<RouteOptions.RouteOption> RouteOptions { get; }
    }
}
