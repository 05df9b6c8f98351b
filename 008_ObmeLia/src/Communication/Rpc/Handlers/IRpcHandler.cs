/*
 * Contract for a handler that serves one RPC exchange over the given connection.
 */
using System.Threading.Tasks;

namespace ObmeLia.Communication.Rpc.Handlers
{
    public interface IRpcHandler
    {
        Task Handle(IRpcConnection connection);
    }
}
