/*
 * Serializable logout payload whose akey and ukey must each be present and match the
 * twenty-character key format, while service URI and user SID are optional.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ObmeLia.DataAnnotations;

namespace ObmeLia.DesktopSessions
{
    [DataContract]
    public class SessionLogoutData
    {
        /// <summary>
        /// Required rejects null or empty values, which ValidStandardKey alone would let through.
        /// </summary>
        [DataMember(Name = "akey", IsRequired = true)]
        [Required]
        [ValidStandardKey]
        public string Akey { get; set; }

        [DataMember(Name = "ukey", IsRequired = true)]
        [Required]
        [ValidStandardKey]
        public string Ukey { get; set; }

        [DataMember(Name = "service_uri")]
        public Uri ServiceUri { get; set; }

        [DataMember(Name = "user_sid")]
        public string UserSid { get; set; }

        public SessionLogoutData(string akey, string ukey, Uri serviceUri, string userSid = null)
        {
            Akey = akey;
            Ukey = ukey;
            ServiceUri = serviceUri;
            UserSid = userSid;
        }
    }
}
