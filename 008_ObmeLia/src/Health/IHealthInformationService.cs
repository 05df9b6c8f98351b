using System;
using ObmeLia.Health.Identifiers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObmeLia.Health
{
    /// <summary>
    /// Responsible for checking machine wide health information.
    /// </summary>
    public interface IHealthInformationService
    {
        /// <summary>
        /// A unique identifier for the device being checked.
        /// This value will typically be a combination of OS account Id, license and machine identifiers.
        /// </summary>
        string GetUniqueSystemId();

        /// <summary>
        /// Gets the name of the OS.
        /// </summary>
        /// <example>
        /// [ "Windows", "macOS", "Linux" ]
        /// </example>
        string GetOperatingSystem();

        /// <summary>
        /// Gets a named OS edition: Windows only (i.e. "Works")
        /// </summary>
        /// <returns></returns>
        string GetOperatingSystemEdition();

        /// <summary>
        /// Returns an object that adheres to IWindowsVersion, or null if system isn't Windows
        /// </summary>
        /// <returns></returns>
        IWindowsVersion GetOperatingSystemVersion();

        /// <summary>
        /// Returns NULL if UBR key is not found in registry
        /// - Only Windows
        /// </summary>
        /// <returns></returns>
        string GetOperatingSystemBuildVersion();

        /// <summary>
        /// Name of distro
        /// </summary>
        /// <returns>Returns NULL if not a Linux instance.</returns>
        string GetDistroName();
        
        /// <summary>
        /// Indicates if the operating system is up to date.
        /// </summary>
        /// <param name="checkOnline">Whether or not it should check for the updates online.</param>
        Task<bool> IsOperatingSystemUpToDate(bool checkOnline);

        /// <summary>
        /// Name of the calling application.
        /// </summary>
        string GetApplicationName();

        /// <summary>
        /// Version of the calling application.
        /// </summary>
        string GetApplicationVersion();

        /// <summary>
        /// Get the device's device name.
        /// Note:   Obfuscated elsewhere.
        /// </summary>
        string GetDeviceName();

        /// <summary>
        /// Check if a password is set for the current user of the OS.
        /// </summary>
        /// <param name="browserProcessOwner">If given, this must be all lower case, Will check password first, else will
        ///                                   check password for the user of the given process.
        ///                                   For the SSO-enabled /healthcheck (browser) use case, we need to check password status
        ///                                   of the user running the browser.HealthAPI.cs will contain the .NET code that sends
        ///                                   the browser process owner as the browserProcessOwner to the device health library.</param>
        /// <returns></returns>
        bool? IsPasswordSet(string browserProcessOwner = null);

        /// <summary>
        /// Check if a password is set for the current user of the OS.
        /// For macOS this check is done with OpenDirectory in real-time.
        /// While for other OSs the check is done based on past user action.
        /// </summary>
        /// <param name="browserProcessOwner">If given, this must be all lower case, Will check password first, else will
        ///                                   check password for the user of the given process.
        ///                                       For the SSO-enabled /healthcheck (browser) use case, we need to check password status
        ///                                       of the user running the browser.  HealthAPI.cs will contain the .NET code that sends
        ///                                       the browser process owner as the browserProcessOwner to the device health library.
        /// </param>
        /// <param name="usedRealtimeCheck">Outputs if the check was done in realtime.</param>
        /// <returns></returns>
        bool? IsPasswordSet(out bool usedRealtimeCheck, string browserProcessOwner = null);

        /// <summary>
        /// Check if biometric is enabled in the OS.
        /// </summary>
        /// <returns></returns>
        Task<bool> IsBiometricEnabled();

        /// <summary>
        /// Check if the HDD, or flash memory (on mobile devices) is encrypted.
        /// For non-portable desktops, we don't care about the encryption state,
        /// but we report the provider if disk encryption is enabled.
        /// </summary>
        /// <returns></returns>
        EncryptionStatus GetEncryptionStatus();

        /// <summary>
        /// Check if the OS firewall is enabled.
        /// </summary>
        /// <returns></returns>
        bool IsFirewallEnabled();

        /// <summary>
        /// Get a list of built-in security products found on the OS.
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<Agent>> GetSecurityAgents(Uri customAgentsUrl, string customAgentsSha256);

        /// <summary>
        /// Check if screen lock is enabled.
        /// </summary>
        /// <returns></returns>
        bool IsScreenLockEnabled();

        /// <summary>
        /// Idle seconds before the screen locks. Pair it with IsScreenLockEnabled when reading.
        /// </summary>
        int SecondsBeforeScreenLock();

        /// <summary>
        /// Feeds IHealthCheckData.IsVirtualMachine.
        /// </summary>
        bool IsVirtualMachine();

        /// <summary>
        /// See https://en.wikipedia.org/wiki/Domain_Name_System.
        /// </summary>
        /// <returns></returns>
        string GetDomainDnsName();

        /// <summary>
        /// See https://en.wikipedia.org/wiki/List_of_DNS_record_types#A
        /// </summary>
        /// <returns></returns>
        string GetHostName();

        /// <summary>
        /// Windows machine identifier. It is one of the inputs available for building device
        /// identity, together with the SIDs below.
        /// </summary>
        string GetMachineGuid();

        /// <summary>
        /// Needs both the domain name and the host name. GetDomainDnsName and GetHostName supply
        /// matching values.
        /// </summary>
        string GetDomainSid(string domainName, string hostName);

        /// <summary>
        /// Takes only the host name, unlike GetDomainSid.
        /// </summary>
        string GetComputerSid(string hostName);

        /// <summary>
        /// Gets the requestor process's user sid, to be used as the user id.
        /// </summary>
        /// <returns></returns>
        string GetCurrentUserSid();

        /// <summary>
        /// Returns the Intune id chosen together with every id found, so that several candidates
        /// can be noticed.
        /// </summary>
        IntuneIdWithAllFoundIds GetIntuneId();

        /// <summary>
        /// MDM and agent identifiers. These feed the identifiers in the report, and problems are
        /// described in MdmIdentityCollectionErrors.
        /// </summary>
        string GetAmpGuid();

        string GetWorkspaceOneClientId();

        /// <summary>
        /// The optional userName narrows the fingerprint to that user. The default null leaves the
        /// choice to the implementation.
        /// </summary>
        IEnumerable<string> GetWiFiFingerprint(string userName = null);

        /// <summary>
        /// Describes the fingerprint data. Keep it consistent with GetWiFiFingerprint so that the
        /// report's flag and age match its entries.
        /// </summary>
        bool GetWiFiFingerprintIncludesBssid();

        /// <summary>
        /// Nullable: no age is available when no fingerprint time is known.
        /// </summary>
        int? GetWiFiFingerprintAgeSeconds();

        /// <summary>
        /// Async because it builds the connection-component report; see
        /// ICalriLiaHealthReporter.
        /// </summary>
        Task<CalriLiaHealthReport> GetCalriLiaHealthReport();

        /// <summary>
        /// Gets additional information about a browser's executable signature.
        /// Though ultimately the endpoint is being enrolled through Access Gateway,
        /// we don't want to raise alarm bells on the backend about potential tampering
        /// if the version of the file is accurate that is already in the browser catalog.
        /// </summary>
        /// <remarks>
        /// On Macs, the browser signature is verified to be from a trusted publisher.
        /// </remarks>
        /// <param name="browserFilename">Full, escaped path to browser process from the Agent.</param>
        /// <returns></returns>
        HealthCheckBrowserProcessSignatureInfo GetBrowserSignatureInfo(string browserFilename);
        
        /// <summary>
        /// Gets the .NET CLR version on the endpoint.
        /// </summary>
        /// <returns></returns>
        string GetNetFrameworkVersion();

        /// <summary>
        /// Feeds IHealthCheckData.SupportsHardwareSecurity.
        /// </summary>
        bool GetSupportsHardwareSecurity();

        /// <summary>
        /// Gets the status of the bluetooth adapter.
        /// </summary>
        Task<string> GetBluetoothStatus();

        /// <summary>
        /// Server and MDM flags feed IsWindowsServer and IsMdmDevice in the report.
        /// </summary>
        bool IsWindowsServer();
        bool IsMdmDevice();

        /// <summary>
        /// For macOS, this gets the IOServicePlane System UUID.
        /// For Linux, this gets the /etc/machine-id, which will be a 32 length hex string,
        ///   and wraps it in a UUID object.  We don't want to use the /sys/class/dmi/id/product_uuid
        ///   method becuase it is only available with elevated privileges.
        /// </summary>
        /// <returns></returns>
        Guid? GetComputerSystemProductId();

        /// <summary>
        /// Collected with the other agent ids. Failures belong in MdmIdentityCollectionErrors.
        /// </summary>
        string GetCrowdstrikeAgentId();
        /// <summary>
        /// Returns one entry per installed .NET runtime, unlike GetNetFrameworkVersion, which
        /// returns a single value.
        /// </summary>
        IEnumerable<string> GetInstalledNetRuntimes();
    }
}
