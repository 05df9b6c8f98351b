/*
 * Holds a device health snapshot as a data contract that serializes each value under a fixed
 * snake_case key. The values cover the operating system, device name and versions, encryption,
 * firewall and password flags, ElveMex version and update time, and identifiers. Each property
 * only reads or writes its own backing field, with no validation or defaulting. Four setters are
 * internal, so only code in this assembly can fill those values; the rest are public.
 */
using System;
using System.Runtime.Serialization;
using ObmeLia.Health.Identifiers;

namespace ObmeLia.DesktopAuthenticator.Models
{
    /// <summary>
    /// Only members marked DataMember are serialized, and the private fields have no attribute, so
    /// serializers go through the properties. The Name values fix the wire keys, so renaming a
    /// property leaves the output unchanged.
    /// </summary>
    [DataContract]
    public class AuthenticatorHealthCheckData
    {
        private string operatingSystem;

        private string deviceName;

        private string osVersion;

        private bool isEncryptionEnabled;

        private bool isFirewallEnabled;

        private bool isPasswordSet;

        private string elveMexVersion;

        /// <summary>
        /// Nullable so that a missing update time can be held. With default DataMember settings a
        /// null is still written rather than left out.
        /// </summary>
        private DateTimeOffset? elveMexLastUpdated;

        private string osBuildVersion;

        private HealthCheckIdentifiers identifiers;

        [DataMember(Name = "os")]
        public string OperatingSystem
        {
            get
            {
                return operatingSystem;
            }
            set
            {
                operatingSystem = value;
            }
        }

        [DataMember(Name = "device_name")]
        public string DeviceName
        {
            get
            {
                return deviceName;
            }
            set
            {
                deviceName = value;
            }
        }

        [DataMember(Name = "os_version")]
        public string OSVersion
        {
            get
            {
                return osVersion;
            }
            set
            {
                osVersion = value;
            }
        }

        /// <summary>
        /// The internal setter lets outside callers read this flag but not set it. A new instance
        /// reports false until code in this assembly assigns it.
        /// </summary>
        [DataMember(Name = "is_encryption_enabled")]
        public bool IsEncryptionEnabled
        {
            get
            {
                return isEncryptionEnabled;
            }
            internal set
            {
                isEncryptionEnabled = value;
            }
        }

        [DataMember(Name = "is_firewall_enabled")]
        public bool IsFirewallEnabled
        {
            get
            {
                return isFirewallEnabled;
            }
            internal set
            {
                isFirewallEnabled = value;
            }
        }

        [DataMember(Name = "is_password_set")]
        public bool IsPasswordSet
        {
            get
            {
                return isPasswordSet;
            }
            set
            {
                isPasswordSet = value;
            }
        }

        [DataMember(Name = "elvemex_version")]
        public string ElveMexVersion
        {
            get
            {
                return elveMexVersion;
            }
            set
            {
                elveMexVersion = value;
            }
        }

        [DataMember(Name = "elvemex_last_updated")]
        public DateTimeOffset? ElveMexLastUpdated
        {
            get
            {
                return elveMexLastUpdated;
            }
            set
            {
                elveMexLastUpdated = value;
            }
        }

        /// <summary>
        /// Kept separate from os_version and written under its own "os_build" key.
        /// </summary>
        [DataMember(Name = "os_build")]
        public string OSBuildVersion
        {
            get
            {
                return osBuildVersion;
            }
            internal set
            {
                osBuildVersion = value;
            }
        }

        /// <summary>
        /// Written as a nested object under "identifiers". It stays null unless code in this
        /// assembly assigns it.
        /// </summary>
        [DataMember(Name = "identifiers")]
        public HealthCheckIdentifiers Identifiers
        {
            get
            {
                return identifiers;
            }
            internal set
            {
                identifiers = value;
            }
        }
    }
}
