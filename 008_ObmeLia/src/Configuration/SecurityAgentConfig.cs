/*
 * Describes one security agent as read by a DataContract serializer from the keys api_label and
 * pretty_name, both marked Required.
 */
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace ObmeLia.Configuration
{
    [DataContract]
    public class SecurityAgentConfig
    {
        [Required]
        [DataMember(Name = "api_label")]
        public string ApiLabel { get; set; }

        [Required]
        [DataMember(Name = "pretty_name")]
        public string PrettyName { get; set; }
    }
}
