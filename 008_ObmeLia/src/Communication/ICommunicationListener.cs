/*
 * Receives the log messages that CommunicationServer forwards from pipe clients.
 */
using ObmeLia.Logging;

namespace ObmeLia.Communication {
	public interface ICommunicationListener {
		void LogMessage(Logging.Logger.LogLevel level, string message);
	}
}
