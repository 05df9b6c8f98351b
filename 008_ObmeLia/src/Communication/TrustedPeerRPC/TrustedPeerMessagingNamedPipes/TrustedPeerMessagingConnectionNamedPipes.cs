/*
 * Wraps an accepted named pipe connection as a trusted-peer messaging connection, giving its pipe
 * stream to the base class and keeping the wrapper so Cancel can dispose it.
 */
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.TrustedPeerRPC.TrustedPeerMessagingNamedPipes
{
	public class TrustedPeerMessagingConnectionNamedPipes : TrustedPeerMessagingConnection
	{
		private readonly INamedPipeConnection client;

		public TrustedPeerMessagingConnectionNamedPipes(INamedPipeConnection client, 
				ISerializeService serializeService) : base(client.Pipe, serializeService)
		{
			this.client = client;
		}

		public override void Cancel()
		{
			client.Dispose();

			base.Cancel();
		}
	}
}
