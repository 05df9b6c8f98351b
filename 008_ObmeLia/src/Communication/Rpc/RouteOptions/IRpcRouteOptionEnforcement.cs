/*
 * Applies a route option's rule to one RPC connection, returning nothing.
 */
#region 

using JetBrains.Annotations;

#endregion

namespace ObmeLia.Communication.Rpc.RouteOptions
{
    public interface IRpcRouteOptionEnforcement
    {
        void Enforce(
            [NotNull] IRpcConnection connection);
    }
}
