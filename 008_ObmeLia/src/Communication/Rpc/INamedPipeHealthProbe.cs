/*
 * Defines a cancellable asynchronous health check whose result is a boolean.
 */
using JetBrains.Annotations;
using System.Threading;
using System.Threading.Tasks;

namespace ObmeLia.Communication.Rpc
{
    public interface INamedPipeHealthProbe
    {
        [NotNull]
        [ItemNotNull]
        Task<bool> CheckHealthAsync(CancellationToken cancellationToken);
    }
}
