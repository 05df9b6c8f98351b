/*
 * Holds the data-contract body for a desktop session logout: reporting identifiers, the logout
 * type, the OS user and an optional nonce. The constructor fills every field and bundles the three
 * keys into one ReportingIdentifiers object.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ObmeLia.Enums;
using ObmeLia.Health;

namespace ObmeLia.DesktopSessions.Models
{
	[DataContract]
	public class SessionLogoutRequest
	{
		[DataMember(Name = "reporting_identifiers", IsRequired = true)]
		[Required]
		public ReportingIdentifiers ReportingIdentifiers { get; set; }
		[DataMember(Name = "logout_type", IsRequired = true)]
		[Required]
		public DesktopSessionsLogoutType LogoutType { get; set; }
		[DataMember(Name = "os_user_id", IsRequired = true)]
		[Required]
		public string OsUserId { get; set; }
		[DataMember(Name = "nonce", IsRequired = false)]
		public string Nonce { get; set; }

		public SessionLogoutRequest(string akey, string ukey, string compKey,  string osUserId, DesktopSessionsLogoutType logoutType, string nonce = "*")
		{
			ReportingIdentifiers = new ReportingIdentifiers
			{
				AKey = akey,
				UKey = ukey,
				ComputerKey = compKey,
			};

			OsUserId = osUserId;
			LogoutType = logoutType;
			// Nonce defaults to "*" when the caller passes none, so it is always set even though
			// the contract marks it optional.
			Nonce = nonce;
		}
	}
}
