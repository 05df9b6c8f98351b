/*
 * Lists three route option values; the third's name combines the first two.
 */
#region 

using ObmeLia.Communication.Rpc.RouteOptions;
using JetBrains.Annotations;

#endregion

namespace ObmeLia.Communication.Rpc.RouteOptions
{
    [PublicAPI]
    public enum RpcRouteOption
    {
        MicrosoftRdpClient,
        ValnovanOrCalranexSigned,
        MicrosoftRdpClientOrValnovanOrCalranexSigned
    }
}
