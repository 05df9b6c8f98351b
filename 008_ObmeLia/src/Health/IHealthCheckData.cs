using ObmeLia.Communication;
using ObmeLia.Health.Identifiers;
using System;
using System.Collections.Generic;

namespace ObmeLia.Health
{
    /// <summary>
    /// Read-only snapshot of a single device health check, as serialized into the report sent to
    /// the service.
    /// </summary>
    public interface IHealthCheckData
    {
        string TransactionId { get; }
        string DeviceId { get; }
        string ValnovanClientVersion { get; }
        bool IsHealthCheckRetrying { get; }
        string OperatingSystem { get; }
        string OSEdition { get; }
        string OSVersion { get; }
        string OSVersionHumanReadable { get; }
        string OSBuildVersion { get; }
        string DistroName { get; }
        /// <summary>
        /// Nullable, so "not determined" can be reported apart from false.
        /// </summary>
        bool? IsOperatingSystemUpToDate { get; }
        string DeviceName { get; }
        bool? IsPasswordSet { get; }
        /// <summary>
        /// True when IsPasswordSet came from a real-time check rather than past user action. See
        /// IHealthInformationService.IsPasswordSet.
        /// </summary>
        bool UsedRealTimePasswordCheck { get; }
        bool IsBiometricEnabled { get; }
        bool IsEncryptionEnabled { get; }
        bool IsEncryptionSupported { get; }
        bool IsFirewallEnabled { get; }
        IEnumerable<Agent> SecurityAgents { get; }
        bool IsScreenLockEnabled { get; }
        int SecondsBeforeScreenLock { get; }
        CommunicationScheme CommunicationScheme { get; }
        string HttpOrigin { get; }
        DateTime HealthCheckStartTimestamp { get; }
        DateTime HealthCheckEndTimestamp { get; }
        /// <summary>
        /// Total duration of the check in milliseconds. Per-check timings are in
        /// IndividualHealthCheckDurations.
        /// </summary>
        double HealthCheckLengthMillis { get; }
        string BrowserLabel { get; }
        string BrowserVersion { get; }
        string BrowserProcessName { get; }
        bool IsVirtualMachine { get; }
        string DomainName { get; }
        string HostName { get; }
        string NetFrameworkVersion { get; }
        ReportingIdentifiers ReportingIdentifiers { get; }
        HealthCheckIdentifiers Identifiers { get; }

        /// <summary>
        /// Collects error messages relating to WS1/Airwatch, Intune, and CrowdStrike health checks.
        /// </summary>
        string MdmIdentityCollectionErrors { get; }
        IEnumerable<string> WiFiFingerprint { get; }
        /// <summary>
        /// Tells the receiver whether the WiFiFingerprint entries include access point BSSIDs,
        /// which changes what they can be matched against.
        /// </summary>
        bool WiFiFingerprintIncludesBssid { get; }
        /// <summary>
        /// Age of the fingerprint in seconds. Nullable, so a missing age is not confused with zero.
        /// </summary>
        int? WiFiFingerprintAgeSeconds { get; }
        HealthCheckDurations IndividualHealthCheckDurations { get; }
        HealthCheckSystemConfiguration SystemConfiguration { get; }
        HealthCheckUserConfiguration UserConfiguration { get; }
        CalriLiaHealthReport CalriLiaHealthReport { get; }
        /// <summary>
        /// Reports whether hardware-backed signing can be used on this device.
        /// </summary>
        bool SupportsHardwareSecurity { get; }
        HealthCheckBrowserProcessInfo BrowserProcessInfo { get; }
        
        /// <summary>
        /// Computer unique key.
        /// </summary>
        string ComputerKey { get; }

        /// <summary>
        /// Deeply merge <see cref="IHealthCheckData"/> objects, using this object to update a previously
        /// reported object. Useful to patch certain fields.
        /// </summary>
        /// <param name="oldData"></param>
        /// <returns>This object, with updated attributes.</returns>
        IHealthCheckData Merge(IHealthCheckData oldData);

        /// <summary>
        /// Returns a health check data object that doesn't include any attributes that could uniquely identify
        /// the endpoint.  This includes any fields that are already redacted in the JSON reports.
        /// A hash of the returned object can be used to identify the device profile for a given set of policies
        /// without uniquely identifying the endpoint.
        /// </summary>
        /// <returns>An object with health check data that doesn't uniquely identify the endpoint.</returns>
        string GetNonIdentifyingHealthCheckData();

        /// <summary>
        /// Capability flags for the service, alongside the posture results.
        /// </summary>
        bool SupportsAutoRegistration { get; }
        string BluetoothStatus { get; }
        bool IsWindowsServer { get; }
        bool IsMdmDevice { get; }
        bool SupportsOpenSystemBrowser { get; }
        IEnumerable<string> InstalledNetRuntimes { get; }
    }
}
