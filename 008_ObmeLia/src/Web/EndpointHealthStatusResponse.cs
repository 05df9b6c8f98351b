/*
 * Data contract for a health status response, mapping the JSON keys "stat" and "response" and the
 * nested status fields to C# properties.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ObmeLia.Web
{
    [DataContract]
    public class EndpointHealthStatusResponse
    {
        [DataMember(Name = "stat")]
        public string Stat { get; set; }

        /// <summary>
        /// The property is named Status but serializes under the key "response".
        /// </summary>
        [DataMember(Name = "response")]
        public StatusObject Status { get; set; }
    }

    [DataContract]
    public class StatusObject
    {
        [DataMember(Name = "failures")]
        public List<string> Failures { get; set; }

        [DataMember(Name = "helpdesk_message")]
        public string HelpdeskMessage { get; set; }

        [DataMember(Name = "required_version")]
        public string RequiredVersion { get; set; }

        /// <summary>
        /// Values are typed as object, so any serializable value can sit under each key.
        /// </summary>
        [DataMember(Name = "remediation_messages")]
        public Dictionary<string, object> RemediationMessages { get; set; }
    }
}
