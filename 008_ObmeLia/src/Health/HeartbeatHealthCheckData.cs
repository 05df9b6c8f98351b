/*
 * Describes one device heartbeat health report as a data contract whose members are written under
 * snake_case names. Collecting code fills nearly every property through internal setters; only
 * ComputerKey can be set publicly. Members marked IgnoreDataMember stay in memory and are never
 * emitted. The start and end times are kept as DateTime and reach the output only through two
 * string properties that turn them into UTC text whenever they are read.
 */
using System;
using ObmeLia.Health.Identifiers;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ObmeLia.Health
{
    [DataContract]
    public class HeartbeatHealthCheckData
    {
        /// <summary>
        /// The pattern has no offset and no fractional seconds, so the output is UTC text at
        /// whole-second precision; for example, 14:30:05.750 local time at UTC+2 is emitted as
        /// 12:30:05 on the same date.
        /// </summary>
        private const string TimestampFormat = "yyyy-MM-dd HH:mm:ss";

        [DataMember(Name = "device_id")]
        public string DeviceId { get; internal set; }

        [DataMember(Name = "valnovan_client_version")]
        public string ValnovanClientVersion { get; internal set; }

        [DataMember(Name = "os")]
        public string OperatingSystem { get; internal set; }

        [DataMember(Name = "os_edition")]
        public string OSEdition { get; internal set; }

        [DataMember(Name = "os_version")]
        public string OSVersion { get; internal set; }

        /// <summary>
        /// Kept alongside OSVersion for in-process use only; the report carries just the raw
        /// os_version value.
        /// </summary>
        [IgnoreDataMember]
        public string OSVersionHumanReadable { get; internal set; }

        [DataMember(Name = "os_build")]
        public string OSBuildVersion { get; internal set; }

        [DataMember(Name = "linux_distro")]
        public string DistroName { get; internal set; }

        /// <summary>
        /// Nullable and not serialized, so a null here means no up-to-date verdict was made, and it
        /// never reaches the report either way.
        /// </summary>
        [IgnoreDataMember]
        public bool? IsOperatingSystemUpToDate { get; internal set; }

        [DataMember(Name = "device_name")]
        public string DeviceName { get; internal set; }

        /// <summary>
        /// Nullable, unlike the other security flags, so an unknown password state can stay
        /// distinct from false.
        /// </summary>
        [DataMember(Name = "is_password_set")]
        public bool? IsPasswordSet { get; internal set; }

        [IgnoreDataMember]
        public bool IsBiometricEnabled { get; internal set; }

        [DataMember(Name = "is_encryption_enabled")]
        public bool IsEncryptionEnabled { get; internal set; }

        [DataMember(Name = "is_encryption_supported")]
        public bool IsEncryptionSupported { get; internal set; }

        [DataMember(Name = "is_firewall_enabled")]
        public bool IsFirewallEnabled { get; internal set; }

        [DataMember(Name = "security_agents")]
        public IEnumerable<Agent> SecurityAgents { get; internal set; }

        [DataMember(Name = "management_agents")]
        public IEnumerable<Agent> ManagementAgents { get; internal set; }

        [DataMember(Name = "is_screen_lock_enabled")]
        public bool IsScreenLockEnabled { get; internal set; }

        [DataMember(Name = "seconds_before_screen_lock")]
        public int SecondsBeforeScreenLock { get; internal set; }

        /// <summary>
        /// Computed on every read from HealthCheckStartTimestamp, so it always reflects the current
        /// DateTime. The empty private setter gives the data contract serializer the set accessor
        /// it requires for a data member, and any value written to it during deserialization is
        /// discarded.
        /// </summary>
        [DataMember(Name = "health_check_start_timestamp")]
        public string HealthCheckStartTimestampString
        {
            get
            {
                return this.HealthCheckStartTimestamp.ToUniversalTime().ToString(TimestampFormat);
            }
            private set { }
        }

        /// <summary>
        /// Works the same way as the start string, reading from HealthCheckEndTimestamp instead.
        /// </summary>
        [DataMember(Name = "health_check_end_timestamp")]
        public string HealthCheckEndTimestampString
        {
            get
            {
                return this.HealthCheckEndTimestamp.ToUniversalTime().ToString(TimestampFormat);
            }
            private set { }
        }

        /// <summary>
        /// ToUniversalTime leaves a Utc value unchanged and treats both Local and Unspecified kinds
        /// as local time, so the Kind of the assigned value decides the emitted text.
        /// </summary>
        [IgnoreDataMember]
        public DateTime HealthCheckStartTimestamp { get; internal set; }
        [IgnoreDataMember]
        public DateTime HealthCheckEndTimestamp { get; internal set; }

        /// <summary>
        /// Stored independently and not derived here from the two timestamps.
        /// </summary>
        [DataMember(Name = "health_check_length_millis")]
        public double HealthCheckLengthMillis { get; internal set; }

        [DataMember(Name = "is_virtual_machine")]
        public bool IsVirtualMachine { get; internal set; }

        [DataMember(Name = "reporting_identifiers")]
        public ReportingIdentifiers ReportingIdentifiers { get; internal set; }

        [DataMember(Name = "identifiers")]
        public HealthCheckIdentifiers Identifiers { get; internal set; }

        [DataMember(Name = "mdm_identity_collection_errors")]
        public string MdmIdentityCollectionErrors { get; internal set; }


        [DataMember(Name = "wifi_fingerprint")]
        public IEnumerable<string> WiFiFingerprint { get; internal set; }

        [DataMember(Name = "wifi_fingerprint_includes_bssid")]
        public bool WiFiFingerprintIncludesBssid { get; internal set; }

        /// <summary>
        /// Nullable, so a fingerprint with no known age can be reported as null instead of zero.
        /// </summary>
        [DataMember(Name = "wifi_fingerprint_age_seconds")]
        public int? WiFiFingerprintAgeSeconds { get; internal set; }

        [DataMember(Name = "individual_health_check_durations_millis")]
        public HealthCheckDurations IndividualHealthCheckDurations { get; internal set; }

        [DataMember(Name = "system_configuration")]
        public HealthCheckSystemConfiguration SystemConfiguration { get; internal set; }

        [DataMember(Name = "user_configuration")]
        public HealthCheckUserConfiguration UserConfiguration { get; internal set; }

        [DataMember(Name = "calrilia")]
        public CalriLiaHealthReport CalriLiaHealthReport { get; internal set; }

        [DataMember(Name = "supports_hardware_security")]
        public bool SupportsHardwareSecurity { get; internal set; }

        /// <summary>
        /// This is the only property with a public setter, so code outside the assembly can assign
        /// it after collection.
        /// </summary>
        [DataMember(Name = "compkey")]
        public string ComputerKey { get; set; }

        [DataMember(Name = "supports_auto_registration")]
        public bool SupportsAutoRegistration { get; internal set; }

        [DataMember(Name = "ble_status")]
        public string BluetoothStatus { get; internal set; }

        [DataMember(Name = "is_windows_server")]
        public bool IsWindowsServer { get; internal set; }

        [DataMember(Name = "is_mdm_device")]
        public bool IsMdmDevice { get; internal set; }

        [DataMember(Name = "supports_open_system_browser")]
        public bool SupportsOpenSystemBrowser { get; internal set; }

    }
}
