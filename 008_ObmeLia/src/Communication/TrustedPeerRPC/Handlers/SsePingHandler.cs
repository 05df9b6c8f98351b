using System.Threading.Tasks;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.TrustedPeerRPC.Handlers
{
    /// <summary>
    /// Answers DHA.SSE.Ping, so the peer sees that this end is connected and responding.
    /// </summary>
    public class SsePingHandler : TrustedPeerRPCHandler
    {
        public SsePingHandler(ISerializeService serializeService) : base(serializeService)
        {
        }

        public override Task<TrustedPeerMessage> Handle(TrustedPeerMessage message)
        {
            return Task.FromResult(new TrustedPeerMessage());
        }
    }
}
