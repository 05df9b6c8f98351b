/*
 * Payload pairing an akey with an optional SSO email; the constructor validates itself and throws
 * ArgumentException when the akey is missing or malformed.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ObmeLia.Command;
using ObmeLia.DataAnnotations;

namespace ObmeLia.DesktopSessions
{
    [DataContract]
    public class SsoEmailData
    {
        [Required]
        [ValidStandardKey]
        [DataMember(Name = "akey", IsRequired = true)]
        public string Akey { get; set; }

        [DataMember(Name = "sso_user_email")]
        public string SsoUserEmail { get; set; }

        public SsoEmailData(string akey, string email)
        {
            Akey = akey;
            SsoUserEmail = email;
            // Runs last so both fields are set; deserialization through the data contract skips
            // constructors and therefore this check.
            CommandParser.AssertCommandValid(this);
        }
    }
}
