/*
 * Extends an RPC handler with the route options it declares, a non-null sequence of non-null
 * entries.
 */
#region 

using System.Collections.Generic;
using ObmeLia.Communication.Rpc.RouteOptions;
using JetBrains.Annotations;

#endregion

namespace ObmeLia.Communication.Rpc.Handlers
{
    public interface IRpcHandlerWithRouteOptions : IRpcHandler
    {
        [NotNull]
        [ItemNotNull]
        IEnumerable<RpcRouteOption> RouteOptions
        {
            get;
        }
    }
}
