/*
 * Describes the Windows-specific part of a security agent configuration as data-contract types,
 * read and written under snake_case member names. The nested types form a tree under the windows
 * member: OS support flags and labels, lists of services and registry status indicators, and an
 * optional versions retriever. Both registry entry kinds share a key and subkey location.
 */
using LanteLor.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using ObmeLia.DataAnnotations;

namespace ObmeLia.Configuration
{
    [DataContract]
    public class WindowsSecurityAgentConfig : SecurityAgentConfig
    {
        [DataMember(Name = "windows")]
        [ValidateObjectProperties]
        public OsConfig Windows { get; set; }

        [DataContract]
        public class OsConfig
        {
            /// <summary>
            /// For a non-nullable bool, Required always passes, so it is IsRequired on the data
            /// member that makes a document without desktop_supported fail to deserialize.
            /// </summary>
            [Required]
            [DataMember(Name = "desktop_supported", IsRequired = true)]
            public bool DesktopSupported { get; set; }

            [Required]
            [DataMember(Name = "server_supported", IsRequired = true)]
            public bool ServerSupported { get; set; }

            /// <summary>
            /// EmitDefaultValue false leaves a null label out of serialized output instead of
            /// writing it as null.
            /// </summary>
            [DataMember(Name = "security_center_label", EmitDefaultValue = false)]
            public String SecurityCenterLabel { get; set; }

            [DataMember(Name = "app_version_label", EmitDefaultValue = false)]
            public String AppVersionLabel { get; set; }

            /// <summary>
            /// Without EmitDefaultValue false, a false value is still written out, unlike the
            /// optional members around it.
            /// </summary>
            [DataMember(Name = "is_exact_product_name_match")]
            public bool IsExactProductNameMatch { get; set; }

            [DataMember(Name = "services", EmitDefaultValue = false)]
            [ValidateEnumerable(allowNullElements: false)]
            public List<SecurityAgentServiceConfig> Services { get; set; }

            [DataMember(Name = "registry_status_indicators", EmitDefaultValue = false)]
            [ValidateEnumerable(allowNullElements: false)]
            public List<RegistryStatusIndicatorConfig> RegistryStatusIndicators { get; set; }

            [DataMember(Name = "versions_retriever", EmitDefaultValue = false)]
            [ValidateObjectProperties]
            public WindowsVersionsRetrieverConfig VersionsRetriever { get; set; }
        }

        [DataContract]
        public class RegistryLocationConfig
        {
            /// <summary>
            /// Key and Subkey are enforced only by validation, not by the data contract, since
            /// their DataMember attributes do not set IsRequired.
            /// </summary>
            [Required]
            [DataMember(Name = "key")]
            [ValidSecurityAgentRegistryRoot]
            public string Key { get; set; }

            [Required]
            [DataMember(Name = "subkey")]
            public string Subkey { get; set; }
        }

        [DataContract]
        public class RegistryStatusIndicatorConfig : RegistryLocationConfig
        {
            [DataMember(Name = "expected_value", EmitDefaultValue = false)]
            public string ExpectedValue { get; set; }
        }

        [DataContract]
        public class WindowsVersionsRetrieverRegistryConfig : RegistryLocationConfig
        {
            [DataMember(Name = "version_name")]
            public string VersionName { get; set; }
        }

        [DataContract]
        public class WindowsVersionsRetrieverConfig : VersionsRetrieverConfig
        {
            [DataMember(Name = "registry_locations")]
            public List<WindowsVersionsRetrieverRegistryConfig> RegistryLocations { get; set; }
        }
    }
}
