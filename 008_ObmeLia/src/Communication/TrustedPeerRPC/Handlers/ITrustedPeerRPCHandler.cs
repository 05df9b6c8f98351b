/*
 * Handles one trusted peer message and asynchronously returns a reply.
 */
using System.Threading.Tasks;

namespace ObmeLia.Communication.TrustedPeerRPC.Handlers
{
    public interface ITrustedPeerRPCHandler
    {
        Task<TrustedPeerMessage> Handle(TrustedPeerMessage message);
    }
}
