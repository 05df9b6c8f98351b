using System.Runtime.Serialization;
using ObmeLia.Exceptions;

namespace ObmeLia.Command {
	/// <summary>
	/// Used to register with the SSE event bus.
	/// </summary>
	[DataContract]
	public class SseRegisterCommand : IPostCommand {
		/// <summary>
		/// Command type registered with the protocol. This command type is ignored so it doesn't appear in the JSON
		/// </summary>
		/// <value><see cref="CommandType"/></value>
		[IgnoreDataMember]
		public CommandType Type => CommandType.SseRegister;

		/// <summary>
		/// Verify the validity of the command
		/// </summary>
		/// <exception cref="HealthCheckProtocolException"></exception>
		public void Validate() { }
	}
}
