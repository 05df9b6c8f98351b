/*
 * Takes one health report request and returns a boolean asynchronously; the attribute exempts this
 * interface from a rule about ConfigureAwait(false).
 */
#region 

using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using ObmeLia.SessionBridge.Messages;
using JetBrains.Annotations;

#endregion

namespace ObmeLia.Communication.Rpc
{
    [PublicAPI]
    [SuppressMessage(
        "GeneratedCode", "NEC001W: Do not use Task.ConfigureAwait(false) in async method body",
        Justification = "Inteface code needs not to know this.")]
    public interface ISessionBridgeReportingService
    {
        Task<bool> HandleReportAsync(HealthReportRequest message);
    }
}
