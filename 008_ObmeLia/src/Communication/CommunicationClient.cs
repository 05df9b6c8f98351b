using System;
using System.ServiceModel;

namespace ObmeLia.Communication {
	/// <summary>
	/// This class is a wrapper around <see cref="DuplexClientBase{T}"/> that abstracts away the underlying communication
	/// protocol
	/// </summary>
	public class CommunicationClient : DuplexClientBase<ICommunicationServer> {
		/// <summary>
		/// This client's named pipe ID
		/// </summary>
		/// <value><see cref="Guid"/>The client's named pipe ID</value>
		public Guid PipeID { get; protected set; }

		/// <summary>
		/// The local client to access the underlying server services
		/// </summary>
		/// <value><see cref="ICommunicationServer"/>The local client to access the underlying server services</value>
		public ICommunicationServer Server { get; protected set; }

		/// <summary>
		/// Prepares the client to connect with a named pipe of <paramref name="pipeId"/>
		/// </summary>
		public CommunicationClient(Guid pipeId, object callbackInstance)
			: base(callbackInstance, new NetNamedPipeBinding(), new EndpointAddress($"net.pipe://localhost/{pipeId}")) {
			this.PipeID = pipeId;
			this.Server = this.ChannelFactory.CreateChannel();
			// The session opens inside the constructor, so callbacks can be routed to
			// callbackInstance as soon as the client is built.
			this.Server.OpenSession();
		}
	}
}
