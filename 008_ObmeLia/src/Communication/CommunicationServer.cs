using ObmeLia.Logging;
using System;
using System.ServiceModel;

namespace ObmeLia.Communication {
	/// <summary>
	/// Single is required because the ServiceHost below is given this existing object as its one
	/// service instance.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	public class CommunicationServer : ICommunicationServer {
		ServiceHost serviceHost;
		ICommunicationServerCallback callback;
		ICommunicationListener listener;

		/// <summary>
		/// This server's named pipe ID
		/// </summary>
		/// <value><see cref="Guid"/>This server's named pipe ID</value>
		public Guid PipeID { get; protected set; }

		public CommunicationServer(Guid pipeId, ICommunicationListener listener) {
			this.PipeID = pipeId;
			this.listener = listener;
			this.serviceHost = new ServiceHost(this, new Uri("net.pipe://localhost/"));
			// The relative address is the pipe GUID, so the full address matches the one
			// CommunicationClient builds from the same GUID.
			this.serviceHost.AddServiceEndpoint(typeof(ICommunicationServer), new NetNamedPipeBinding(), this.PipeID.ToString());
			this.serviceHost.Open();
		}

		public void Close() {
			this.serviceHost.Close();
		}

		public void OpenSession() {
			// OperationContext.Current exists only during an incoming call, and each later
			// OpenSession replaces the stored callback.
			this.callback = OperationContext.Current.GetCallbackChannel<ICommunicationServerCallback>();
		}

		public void LogMessage(Logging.Logger.LogLevel level, string message) {
			this.listener.LogMessage(level, message);
		}
	}
}
