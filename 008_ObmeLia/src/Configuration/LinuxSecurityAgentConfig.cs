using LanteLor.DataAnnotations;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;


namespace ObmeLia.Configuration
{
    /// <summary>
    /// Resulting POCO object to define a security agent config for a Linux client.
    /// </summary>
    [DataContract]
    public class LinuxSecurityAgentConfig : SecurityAgentConfig
    {
        /// <summary>
        /// Also matches the DataMember name of the Linux property.
        /// </summary>
        public const string OsName = "linux";

        /// <summary>
        /// Runs validation inside OsConfig, which a plain Required check on the parent would not
        /// do.
        /// </summary>
        [ValidateObjectProperties]
        [DataMember(Name = "linux")]
        public OsConfig? Linux { get; set; }

        /// <summary>
        /// Linux specific configuration
        /// </summary>
        [DataContract]
        public class OsConfig
        {
            [DataMember(Name = "package_name")]
            public string? PackageName { get; set; }

            /// <summary>
            /// Required and MinLength(1) together reject both a missing list and an empty one.
            /// </summary>
            [Required]
            [MinLength(1)]
            // Don't include child object's top level property name in error messages
            [ValidateEnumerable(false)]
            [DataMember(Name = "services")]
            public List<SecurityAgentServiceConfig> Services { get; set; }

            [ValidateObjectProperties]
            [DataMember(Name = "versions_retriever")]
            public VersionsRetrieverConfig? VersionsRetriever { get; set; }
        }
    }
}
