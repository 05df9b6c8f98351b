using ObmeLia.Logging;
using System.ServiceModel;

namespace ObmeLia.Communication {
	/// <summary>
	/// The core communication protocol, this interface outlines a communication channel that performs read and write
	/// operations over a pipe
	/// </summary>
	[ServiceContract(CallbackContract = typeof(ICommunicationServerCallback))]
	public interface ICommunicationServer {
		/// <summary>
		/// Reports the application is up and running with a named pipe connection available. When bi-directional this
		/// message is received before the <see cref="CommunicationClient"/> has finished instantiating.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void OpenSession();


		/// <summary>
		/// Submits a message to be logged.
		/// </summary>
		/// <param name="level">Log level; see <see cref="Logger.LogLevel"/></param>
		/// <param name="message">The string message to log</param>
		[OperationContract(IsOneWay = true)]
		void LogMessage(Logger.LogLevel level, string message);
	}

	/// <summary>
	/// These one-way calls go from the server to the connected client.
	/// </summary>
	public interface ICommunicationServerCallback {
		[OperationContract(IsOneWay = true)]
		void Test(string text);
	}
}
