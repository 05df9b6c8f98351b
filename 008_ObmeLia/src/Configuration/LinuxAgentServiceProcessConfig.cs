using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;


namespace ObmeLia.Configuration
{
    /// <summary>
    /// Resulting POCO object to define a security agent service process config for a Linux client.
    /// </summary>
    [DataContract]
    public class LinuxAgentServiceProcessConfig
    {
        /// <summary>
        /// Name must be present for validation to pass. User stays null when the config omits it.
        /// </summary>
        [Required]
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "user")]
        public string? User { get; set; }
    }
}
