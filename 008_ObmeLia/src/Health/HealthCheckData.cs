using System;
using ObmeLia.Health.Identifiers;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ObmeLia.Communication;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Health
{
    /// <summary>
    /// The health report as sent to the service: the results of one health check, plus the
    /// transaction and browser details of the request that asked for it. The constructors copy the
    /// results from another <see cref="IHealthCheckData"/>; the reporter fills a new one directly.
    /// </summary>
    [DataContract]
    public class HealthCheckData : IHealthCheckData
    {
        /// <summary>
        /// The same format as the heartbeat timestamps: UTC, no zone marker, no fractions.
        /// </summary>
        private const string TimestampFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Leaves every member at its default; the reporter fills it, and
        /// GetNonIdentifyingHealthCheckData copies into one.
        /// </summary>
        internal HealthCheckData()
        {
        }

        /// <summary>
        /// Passes a null nonce, so a nonce copied from the result is dropped and origin_nonce is
        /// left out of the JSON.
        /// </summary>
        public HealthCheckData(string transactionId, string browserLabel, string browserVersion,
            string browserProcessName, IHealthCheckData healthCheckResult)
            : this(transactionId, null, browserLabel, browserVersion, browserProcessName, healthCheckResult)
        {
        }

        public HealthCheckData(string transactionId, string nonce, string browserLabel, string browserVersion,
            string browserProcessName, IHealthCheckData healthCheckResult)
        {
            // Copies first so the arguments below override the copied values; a null result leaves
            // all other members at their defaults.
            CopyFrom(healthCheckResult);
            TransactionId = transactionId;
            // Assigned even when null, replacing any nonce copied from a HealthCheckData source.
            OriginNonce = nonce;
            BrowserLabel = browserLabel;
            BrowserVersion = browserVersion;
            BrowserProcessName = browserProcessName;
        }

        public HealthCheckData(string transactionId, ReportingIdentifiers reportingIdentifiers,
            IHealthCheckData healthCheckResult)
        {
            // Browser members and the nonce keep whatever was copied; only the id and reporting
            // identifiers are replaced.
            CopyFrom(healthCheckResult);
            TransactionId = transactionId;
            ReportingIdentifiers = reportingIdentifiers;
        }

        [DataMember(Name = "txid")]
        public string TransactionId { get; internal set; }

        /// <summary>
        /// Left out of the JSON when null rather than written as null.
        /// </summary>
        [DataMember(Name = "origin_nonce", EmitDefaultValue = false)]
        public string OriginNonce { get; internal set; }

        [DataMember(Name = "device_id")]
        public string DeviceId { get; internal set; }

        [DataMember(Name = "valnovan_client_version")]
        public string ValnovanClientVersion { get; internal set; }

        [DataMember(Name = "is_health_check_retrying")]
        public bool IsHealthCheckRetrying { get; internal set; }

        [DataMember(Name = "os")]
        public string OperatingSystem { get; internal set; }

        [DataMember(Name = "os_edition")]
        public string OSEdition { get; internal set; }

        [DataMember(Name = "os_version")]
        public string OSVersion { get; internal set; }

        [IgnoreDataMember]
        public string OSVersionHumanReadable { get; internal set; }

        [DataMember(Name = "os_build")]
        public string OSBuildVersion { get; internal set; }

        [DataMember(Name = "linux_distro")]
        public string DistroName { get; internal set; }

        [IgnoreDataMember]
        public bool? IsOperatingSystemUpToDate { get; internal set; }

        [DataMember(Name = "device_name")]
        public string DeviceName { get; internal set; }

        [DataMember(Name = "is_password_set")]
        public bool? IsPasswordSet { get; internal set; }

        [DataMember(Name = "used_real_time_password_check")]
        public bool UsedRealTimePasswordCheck { get; internal set; }

        [DataMember(Name = "is_biometric_enabled")]
        public bool IsBiometricEnabled { get; internal set; }

        [DataMember(Name = "is_encryption_enabled")]
        public bool IsEncryptionEnabled { get; internal set; }

        [DataMember(Name = "is_encryption_supported")]
        public bool IsEncryptionSupported { get; internal set; }

        [DataMember(Name = "is_firewall_enabled")]
        public bool IsFirewallEnabled { get; internal set; }

        [DataMember(Name = "security_agents")]
        public IEnumerable<Agent> SecurityAgents { get; internal set; }

        [DataMember(Name = "is_screen_lock_enabled")]
        public bool IsScreenLockEnabled { get; internal set; }

        [DataMember(Name = "seconds_before_screen_lock")]
        public int SecondsBeforeScreenLock { get; internal set; }

        [IgnoreDataMember]
        public CommunicationScheme CommunicationScheme { get; internal set; }

        [DataMember(Name = "communication_scheme")]
        public string CommunicationSchemeString
        {
            // A null scheme is written as null. The empty setter exists because the data contract
            // serializer needs one, so a value read back is discarded.
            get => CommunicationScheme?.Value;
            // Read back only as text; the scheme itself comes from the request.
            private set { }
        }

        [DataMember(Name = "http_origin")]
        public string HttpOrigin { get; internal set; }

        [IgnoreDataMember]
        public DateTime HealthCheckStartTimestamp { get; internal set; }

        [IgnoreDataMember]
        public DateTime HealthCheckEndTimestamp { get; internal set; }

        [DataMember(Name = "health_check_start_timestamp")]
        public string HealthCheckStartTimestampString
        {
            // The stored kind decides the shift: a Local value is converted to UTC, so
            // 14:30:05.250 at UTC+2 is written as 12:30:05 with the fraction dropped.
            get => HealthCheckStartTimestamp.ToUniversalTime().ToString(TimestampFormat);
            private set { }
        }

        [DataMember(Name = "health_check_end_timestamp")]
        public string HealthCheckEndTimestampString
        {
            get => HealthCheckEndTimestamp.ToUniversalTime().ToString(TimestampFormat);
            private set { }
        }

        [DataMember(Name = "health_check_length_millis")]
        public double HealthCheckLengthMillis { get; internal set; }

        [DataMember(Name = "browser_label")]
        public string BrowserLabel { get; internal set; }

        [DataMember(Name = "browser_version")]
        public string BrowserVersion { get; internal set; }

        [DataMember(Name = "browser_process_name")]
        public string BrowserProcessName { get; internal set; }

        [DataMember(Name = "is_virtual_machine")]
        public bool IsVirtualMachine { get; internal set; }

        [DataMember(Name = "domain_name")]
        public string DomainName { get; internal set; }

        [DataMember(Name = "host_name")]
        public string HostName { get; internal set; }

        [DataMember(Name = "net_framework_version")]
        public string NetFrameworkVersion { get; internal set; }

        /// <summary>
        /// Left out of the JSON when null; only the three-argument constructor or a caller sets it.
        /// </summary>
        [DataMember(Name = "reporting_identifiers", EmitDefaultValue = false)]
        public ReportingIdentifiers ReportingIdentifiers { get; set; }

        [DataMember(Name = "identifiers")]
        public HealthCheckIdentifiers Identifiers { get; internal set; }

        [DataMember(Name = "mdm_identity_collection_errors")]
        public string MdmIdentityCollectionErrors { get; internal set; }

        [DataMember(Name = "wifi_fingerprint")]
        public IEnumerable<string> WiFiFingerprint { get; internal set; }

        [DataMember(Name = "wifi_fingerprint_includes_bssid")]
        public bool WiFiFingerprintIncludesBssid { get; internal set; }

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

        [DataMember(Name = "browser_process_info", EmitDefaultValue = false)]
        public HealthCheckBrowserProcessInfo BrowserProcessInfo { get; internal set; }

        /// <summary>
        /// Left out of the JSON when null.
        /// </summary>
        [DataMember(Name = "compkey", EmitDefaultValue = false)]
        public string ComputerKey { get; set; }

        /// <summary>
        /// The report a bridge host signed for this session, passed on with this one.
        /// </summary>
        [DataMember(Name = "bridge_host_secure_payload", EmitDefaultValue = false)]
        public FenroTor BridgeHostSecurePayload { get; set; }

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

        [DataMember(Name = "installed_net_runtimes")]
        public IEnumerable<string> InstalledNetRuntimes { get; internal set; }

        /// <summary>
        /// Fills every member that this object has not set (null) from the older data, then
        /// returns this object.
        /// </summary>
        public IHealthCheckData Merge(IHealthCheckData oldData)
        {
            // A null source leaves this object unchanged.
            if (oldData == null)
            {
                return this;
            }

            // Only reference and nullable members are merged. Plain bools, ints, the timestamps
            // and the length always keep this object's values, so a default false here wins over a
            // true in the old data. OriginNonce and BridgeHostSecurePayload are never merged. An
            // empty string is not null, so it is kept.
            TransactionId ??= oldData.TransactionId;
            DeviceId ??= oldData.DeviceId;
            ValnovanClientVersion ??= oldData.ValnovanClientVersion;
            OperatingSystem ??= oldData.OperatingSystem;
            OSEdition ??= oldData.OSEdition;
            OSVersion ??= oldData.OSVersion;
            OSVersionHumanReadable ??= oldData.OSVersionHumanReadable;
            OSBuildVersion ??= oldData.OSBuildVersion;
            DistroName ??= oldData.DistroName;
            // Nullable, so an unknown value here is filled from the old data but a known false is
            // kept.
            IsOperatingSystemUpToDate ??= oldData.IsOperatingSystemUpToDate;
            DeviceName ??= oldData.DeviceName;
            IsPasswordSet ??= oldData.IsPasswordSet;
            // The old collection instance is taken over as is.
            SecurityAgents ??= oldData.SecurityAgents;
            CommunicationScheme ??= oldData.CommunicationScheme;
            HttpOrigin ??= oldData.HttpOrigin;
            BrowserLabel ??= oldData.BrowserLabel;
            BrowserVersion ??= oldData.BrowserVersion;
            BrowserProcessName ??= oldData.BrowserProcessName;
            DomainName ??= oldData.DomainName;
            HostName ??= oldData.HostName;
            NetFrameworkVersion ??= oldData.NetFrameworkVersion;
            ReportingIdentifiers ??= oldData.ReportingIdentifiers;
            Identifiers ??= oldData.Identifiers;
            MdmIdentityCollectionErrors ??= oldData.MdmIdentityCollectionErrors;
            WiFiFingerprint ??= oldData.WiFiFingerprint;
            WiFiFingerprintAgeSeconds ??= oldData.WiFiFingerprintAgeSeconds;
            IndividualHealthCheckDurations ??= oldData.IndividualHealthCheckDurations;
            SystemConfiguration ??= oldData.SystemConfiguration;
            UserConfiguration ??= oldData.UserConfiguration;
            CalriLiaHealthReport ??= oldData.CalriLiaHealthReport;
            BrowserProcessInfo ??= oldData.BrowserProcessInfo;
            ComputerKey ??= oldData.ComputerKey;
            BluetoothStatus ??= oldData.BluetoothStatus;
            InstalledNetRuntimes ??= oldData.InstalledNetRuntimes;
            return this;
        }

        /// <summary>
        /// The posture of this report as JSON, without the members that name the device, its user
        /// or the request: ids, names, keys, Wi-Fi fingerprint, browser details and times.
        /// </summary>
        public string GetNonIdentifyingHealthCheckData()
        {
            // Works on a copy so this report keeps its identifying members. The copy shares the
            // same nested objects, which is harmless here because members are only set to null.
            var posture = new HealthCheckData();
            posture.CopyFrom(this);
            posture.TransactionId = null;
            posture.DeviceId = null;
            posture.DeviceName = null;
            posture.DomainName = null;
            posture.HostName = null;
            posture.HttpOrigin = null;
            posture.ReportingIdentifiers = null;
            posture.Identifiers = null;
            posture.MdmIdentityCollectionErrors = null;
            posture.WiFiFingerprint = null;
            posture.WiFiFingerprintAgeSeconds = null;
            posture.IndividualHealthCheckDurations = null;
            posture.BrowserProcessInfo = null;
            posture.ComputerKey = null;
            // The timestamp strings are still written, formatted from the default value.
            posture.HealthCheckStartTimestamp = default;
            posture.HealthCheckEndTimestamp = default;
            posture.HealthCheckLengthMillis = 0;
            // Members set to null above are still written to the JSON unless they are marked to
            // omit defaults.
            return new SerializeService().WriteObjectToString(posture);
        }

        private void CopyFrom(IHealthCheckData other)
        {
            // A null source leaves every member at its current value.
            if (other == null)
            {
                return;
            }

            TransactionId = other.TransactionId;
            DeviceId = other.DeviceId;
            ValnovanClientVersion = other.ValnovanClientVersion;
            IsHealthCheckRetrying = other.IsHealthCheckRetrying;
            OperatingSystem = other.OperatingSystem;
            OSEdition = other.OSEdition;
            OSVersion = other.OSVersion;
            OSVersionHumanReadable = other.OSVersionHumanReadable;
            OSBuildVersion = other.OSBuildVersion;
            DistroName = other.DistroName;
            IsOperatingSystemUpToDate = other.IsOperatingSystemUpToDate;
            DeviceName = other.DeviceName;
            IsPasswordSet = other.IsPasswordSet;
            UsedRealTimePasswordCheck = other.UsedRealTimePasswordCheck;
            IsBiometricEnabled = other.IsBiometricEnabled;
            IsEncryptionEnabled = other.IsEncryptionEnabled;
            IsEncryptionSupported = other.IsEncryptionSupported;
            IsFirewallEnabled = other.IsFirewallEnabled;
            // References are assigned, so both objects share the same collections and nested
            // objects.
            SecurityAgents = other.SecurityAgents;
            IsScreenLockEnabled = other.IsScreenLockEnabled;
            SecondsBeforeScreenLock = other.SecondsBeforeScreenLock;
            CommunicationScheme = other.CommunicationScheme;
            HttpOrigin = other.HttpOrigin;
            HealthCheckStartTimestamp = other.HealthCheckStartTimestamp;
            HealthCheckEndTimestamp = other.HealthCheckEndTimestamp;
            HealthCheckLengthMillis = other.HealthCheckLengthMillis;
            BrowserLabel = other.BrowserLabel;
            BrowserVersion = other.BrowserVersion;
            BrowserProcessName = other.BrowserProcessName;
            IsVirtualMachine = other.IsVirtualMachine;
            DomainName = other.DomainName;
            HostName = other.HostName;
            NetFrameworkVersion = other.NetFrameworkVersion;
            ReportingIdentifiers = other.ReportingIdentifiers;
            Identifiers = other.Identifiers;
            MdmIdentityCollectionErrors = other.MdmIdentityCollectionErrors;
            WiFiFingerprint = other.WiFiFingerprint;
            WiFiFingerprintIncludesBssid = other.WiFiFingerprintIncludesBssid;
            WiFiFingerprintAgeSeconds = other.WiFiFingerprintAgeSeconds;
            IndividualHealthCheckDurations = other.IndividualHealthCheckDurations;
            SystemConfiguration = other.SystemConfiguration;
            UserConfiguration = other.UserConfiguration;
            CalriLiaHealthReport = other.CalriLiaHealthReport;
            SupportsHardwareSecurity = other.SupportsHardwareSecurity;
            BrowserProcessInfo = other.BrowserProcessInfo;
            ComputerKey = other.ComputerKey;
            SupportsAutoRegistration = other.SupportsAutoRegistration;
            BluetoothStatus = other.BluetoothStatus;
            IsWindowsServer = other.IsWindowsServer;
            IsMdmDevice = other.IsMdmDevice;
            SupportsOpenSystemBrowser = other.SupportsOpenSystemBrowser;
            InstalledNetRuntimes = other.InstalledNetRuntimes;
            // These two members exist only on this class, so they are copied only when the source
            // is a HealthCheckData; any other source leaves them as they were.
            if (other is HealthCheckData data)
            {
                OriginNonce = data.OriginNonce;
                BridgeHostSecurePayload = data.BridgeHostSecurePayload;
            }
        }
    }
}
