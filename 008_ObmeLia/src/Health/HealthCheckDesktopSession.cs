using System.Runtime.Serialization;

namespace ObmeLia.Health {
	/// <summary>
	/// The data holding class which represents the desktop session token
	/// </summary>
	[DataContract]
	public class HealthCheckDesktopSession {
		/// <summary>
		/// The currently valid desktop session token. Can only be set internal to this library.
		/// </summary>
		[DataMember(Name = "desktop_session_token")]
		public string DesktopSessionToken { get; internal set; }
	}
}
