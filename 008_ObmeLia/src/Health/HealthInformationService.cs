/*
 * Collects device health facts for the report builder behind IHealthInformationService, from the
 * Windows registry, the runtime environment and injected services. The constructor stores every
 * collaborator and reads the OS caption once, so later edition queries reuse that value;
 * GetUniqueSystemId also keeps the last non-empty processor id across calls. Failures are handled
 * in one of two ways. Update, encryption and component health report lookups report the error and
 * rethrow it to the caller. Most other lookups report or log the error and return a neutral value
 * instead: false, null, an empty string, -1 or an empty agent result. The members at the end
 * reshape these results into the forms the interface asks for, such as a synchronous encryption
 * status or a plain biometric flag.
 */
using ObmeLia.Health.Identifiers;
using ObmeLia.Enums;
using ObmeLia.Firewall;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.Update;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Security.ExchangeActiveSyncProvisioning;

namespace ObmeLia.Health
{
    public class HealthInformationService : IHealthInformationService
    {
        /// <summary>
        /// Static, so every instance writes through one logger; ErrorAndReport is used where a
        /// failure should be reported, while Error, Warn and Debug only log.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger<HealthInformationService>();

        /// <summary>
        /// These collaborators are assigned only in the constructor within this class, so each
        /// stays fixed for the lifetime of the instance.
        /// </summary>
        public Assembly Assembly { get; private set; }
        public IUpdateService UpdateService { get; private set; }
        public ISecurityAgentService SecurityAgentService { get; private set; }
        public IRegistryService RegistryService { get; private set; }
        public IEncryptionStateService EncryptionStateService { get; private set; }
        public IFileService FileService { get; private set; }
        public ISystemService SystemService { get; private set; }
        public IPackageService PackageService { get; private set; }
        public IPasswordService PasswordService { get; private set; }
        public IUserService UserService { get; private set; }
        public ICalriLiaHealthReporter CalriLiaHealthReporter { get; private set; }
        public IAuthenticodeCertificateService AuthenticodeCertificateService { get; private set; }
        public ITpmConnector TpmConnector { get; private set; }

        /// <summary>
        /// Matched against COMException.HResult in IsFirewallEnabled; HResult is a signed int, so
        /// the value is written as a negative literal.
        /// </summary>
        private const int RpcEndpointNotRegistered = -2147023143; // 0x800706D9
        private readonly IFirewallManager FirewallManager;
        /// <summary>
        /// Built once per instance at field initialisation; GetManufacturer and GetDeviceModel read
        /// its properties on each call.
        /// </summary>
        private readonly EasClientDeviceInformation easClientDeviceInformation = new EasClientDeviceInformation();
        /// <summary>
        /// Filled once in the constructor and returned unchanged by GetOperatingSystemEdition, so a
        /// caption change after construction is not seen.
        /// </summary>
        private readonly string OSEdition;
        /// <summary>
        /// Null until GetUniqueSystemId first gets a non-empty processor id; after that, the cached
        /// value is handed back to GetProcessorId on every call.
        /// </summary>
        private string? processorId;


        public HealthInformationService(Assembly assembly,
                                        IUpdateService updateService,
                                        ISecurityAgentService securityAgentService,
                                        IRegistryService registryService,
                                        IEncryptionStateService encryptionStateService,
                                        IFileService fileService,
                                        ISystemService systemService,
                                        IPackageService packageService,
                                        IPasswordService passwordService,
                                        IUserService userService,
                                        ICalriLiaHealthReporter calriLiaHealthReporter,
                                        ITpmConnector tpmConnector,
                                        IAuthenticodeCertificateService authenticodeCertificateService,
                                        IFirewallManager firewallManager)
        {
            Assembly = assembly;
            UpdateService = updateService;
            SecurityAgentService = securityAgentService;
            RegistryService = registryService;
            EncryptionStateService = encryptionStateService;
            FileService = fileService;
            SystemService = systemService;
            PackageService = packageService;
            PasswordService = passwordService;
            UserService = userService;
            CalriLiaHealthReporter = calriLiaHealthReporter;
            // This must run after SystemService is assigned a few lines above; moving it earlier
            // would call through a null property.
            OSEdition = SystemService.RetrieveOperatingSystemCaption();
            TpmConnector = tpmConnector;
            AuthenticodeCertificateService = authenticodeCertificateService;
            FirewallManager = firewallManager;
        }

        public virtual string GetUniqueSystemId()
        {
            string? deviceId = null;
            try
            {
                // The cached id from an earlier call is passed in, and only a non-empty result
                // replaces the cache.
                deviceId = SystemService.GetProcessorId(processorId);
                if (!string.IsNullOrEmpty(deviceId))
                {
                    processorId = deviceId;
                }
                else
                {
                    logger.Info("Processor Id is empty, falling back to System Publisher Id");
                    // The publisher id is not cached, so every call that gets an empty processor
                    // id asks for it again.
                    deviceId = SystemService.GetSystemPublisherId();
                }
            }
            catch (Exception e)
            {
                // If either lookup throws, whatever deviceId held at that point is returned, and
                // null becomes an empty string below.
                logger.ErrorAndReport("Failed to retrieve device Id", e);
            }
            return deviceId ?? string.Empty;
        }

        public virtual string GetOperatingSystem()
        {
            // Returns the PlatformID enum name, for example "Win32NT", not a version number.
            return Environment.OSVersion.Platform.ToString();
        }

        public virtual string GetOperatingSystemEdition()
        {
            return OSEdition;
        }

        public virtual IWindowsVersion GetOperatingSystemVersion()
        {
            return RegistryUtilities.GetWindowsVersion(SystemService, RegistryService);
        }

        public string GetSystemArchitecture()
        {
            // This tests the bitness of the OS, not of the process, so a 32-bit process on 64-bit
            // Windows still gets "x64".
            return Environment.Is64BitOperatingSystem ? "x64" : "x86"; ;
        }

        public string GetOperatingSystemBuildVersion()
        {
            // Takes only the build part of the version, so a version of 10.0.19045.0 becomes
            // "19045".
            var buildNumber = Environment.OSVersion.Version.Build;
            return buildNumber.ToString();
        }

        public string? GetDistroName()
        {
            // By design, so can return null
            return null;
        }

        public async Task<bool> IsOperatingSystemUpToDate(bool checkOnline)
        {
            try
            {
                var searchResults = await UpdateService.CheckForUpdates(checkOnline);
                // True only when the search reports no pending updates; when checkOnline is false,
                // the result depends on what UpdateService returns for an offline check.
                return !searchResults.HasPendingUpdates;
            }
            catch (Exception e)
            {
                // The error is reported and then rethrown, so callers must handle the failure
                // themselves.
                logger.ErrorAndReport("Failed to retrieve update information", e);
                throw;
            }
        }

        /// <summary>
        /// A null result is passed through unchanged, leaving "unknown" distinct from enabled or
        /// disabled.
        /// </summary>
        public bool? IsOperatingSystemAutomaticUpdatesEnabled() => UpdateService.IsAutoUpdateEnabled();

        public string GetApplicationName()
        {
            // SingleOrDefault gives null when the assembly has no title attribute, and the method
            // then returns an empty name.
            AssemblyTitleAttribute title = Assembly.GetCustomAttributes<AssemblyTitleAttribute>().SingleOrDefault();
            if (title == null)
            {
                return string.Empty;
            }

            string attribute = title.Title;
            // Everything from the first occurrence of the fixed marker text onward is cut off,
            // including its leading space. A title without the marker is returned whole.
            int indexOf = attribute.IndexOf(" Obfuscated with");
            return indexOf == -1 ? attribute : attribute.Substring(0, indexOf);
        }

        public virtual string GetApplicationVersion()
        {
            Version name = Assembly.GetName().Version;
            return $"{name.Major}.{name.Minor}.{name.Build}";
        }

        public string GetDeviceName()
        {
            return Environment.MachineName;
        }

        public string GetManufacturer()
        {
            return easClientDeviceInformation.SystemManufacturer;
        }

        public string GetDeviceModel()
        {
            return easClientDeviceInformation.SystemProductName;
        }

        public virtual bool? IsPasswordSet(out bool usedRealTimeCheck, string? browserProcessOwner = null)
        {
            // When the registry flag disables the check, the method returns null without calling
            // PasswordService and reports that no real-time check was used.
            if (RegistryUtilities.IsPasswordCheckDisabled(RegistryService))
            {
                usedRealTimeCheck = false;
                return null;
            }

            return PasswordService.IsPasswordSet(out usedRealTimeCheck);
        }

        public virtual bool? IsPasswordSet(string? browserProcessOwner = null)
        {
            // A convenience overload that discards the real-time flag.
            return IsPasswordSet(out bool _, browserProcessOwner);
        }

        public virtual async Task<BiometricsEnrollmentStatus?> GetBiometricsEnrollmentStatus()
        {
            try
            {
                // Any failure gives null, which IsBiometricEnabled below treats as not enrolled.
                return await SystemService.GetBiometricsEnrollmentStatus();
            }
            catch (Exception e)
            {
                logger.ErrorAndReport("Failed to retrieve biometrics status", e);
            }

            return null;
        }

        public virtual async Task<EncryptionStatus> GetEncryptionStatus()
        {
            try
            {
                // Unlike biometrics, a failure here is reported and rethrown rather than turned
                // into a default.
                return await EncryptionStateService.GetEncryptionStatus();
            }
            catch (Exception e)
            {
                logger.ErrorAndReport("Failed to retrieve encryption status", e);
                throw;
            }
        }

        public virtual bool IsFirewallEnabled()
        {
            bool result;
            try
            {
                // Every failure path below leaves the result false, so callers cannot tell an
                // unreachable firewall service from a disabled firewall.
                result = FirewallUtilities.IsFirewallEnabled(FirewallManager, RegistryService);
            }
            catch (COMException ex) when (ex.HResult == RpcEndpointNotRegistered)
            {
                // The firewall service's RPC endpoint isn't registered, so the service
                // can't be reached. Log it without reporting and treat the firewall
                // as disabled.
                logger.Error("Firewall service unreachable (RPC endpoint unavailable); reporting firewall as disabled", ex);
                result = false;
            }
            catch (Exception e)
            {
                // Any exception other than the filtered COMException ends up here, including a
                // COMException with a different HResult.
                logger.ErrorAndReport("Failed to perform firewall check", e);
                result = false;
            }

            return result;
        }

        public virtual async Task<ActiveAgentsResult> GetActiveAgents(Uri? customAgentsUrl, string? customAgentsSha256)
        {
            ActiveAgentsResult enabledAgents;
            try
            {
                // Errors are reported and replaced by ActiveAgentsResult.Empty, so
                // GetSecurityAgents does not see an exception from this lookup.
                enabledAgents = await SecurityAgentService.GetActiveAgents(customAgentsUrl, customAgentsSha256);
            }
            catch (Exception e)
            {
                logger.ErrorAndReport("Failed to retrieve agents", e);
                enabledAgents = ActiveAgentsResult.Empty;
            }

            return enabledAgents;
        }

        /// <summary>
        /// Determines if the screen lock is enabled for the current user
        /// </summary>
        /// <returns></returns>
        public bool IsScreenLockEnabled()
        {
            // Both registry values must equal exactly "1": ScreenSaveActive "1" with
            // ScreenSaverIsSecure "0" gives false, as does a missing value.
            bool isScreenLockEnabled;
            try
            {
                string isScreenEnabled = RegistryUtilities.GetControlPanelDesktopSetting("ScreenSaveActive", RegistryService);
                string isScreenSecure = RegistryUtilities.GetControlPanelDesktopSetting("ScreenSaverIsSecure", RegistryService);
                isScreenLockEnabled = isScreenEnabled == "1" && isScreenSecure == "1";
            }
            catch (Exception e)
            {
                logger.ErrorAndReport("Failed to retrieve lock screen settings", e);
                isScreenLockEnabled = false;
            }

            return isScreenLockEnabled;
        }

        /// <summary>
        /// Returns maximum number of seconds before the screen is locked.
        /// Defaults to -1, i.e. no limit or the value couldn't be read.
        /// </summary>
        /// <returns></returns>
        public int SecondsBeforeScreenLock()
        {
            // The value is returned in seconds exactly as stored, so a stored "600" gives 600,
            // while an empty, missing or non-numeric value gives -1.
            int seconds = -1;
            int secondsBeforeScreenLock;
            try
            {
                if (!int.TryParse(RegistryUtilities.GetControlPanelDesktopSetting("ScreenSaveTimeout", RegistryService), out seconds))
                {
                    return -1;
                }

                secondsBeforeScreenLock = seconds;
            }
            catch (Exception e)
            {
                // A failure while reading yields 0 rather than the -1 used for an unparsable
                // value.
                logger.ErrorAndReport("Failed to retrieve seconds before lock screen", e);
                secondsBeforeScreenLock = 0;
            }
            return secondsBeforeScreenLock;
        }

        public virtual bool IsVirtualMachine()
        {
            return SystemService.IsVirtualMachine();
        }

        public string GetDomainDnsName()
        {
            // This is the domain of the current user's context, not necessarily the machine's
            // domain.
            return Environment.UserDomainName;
        }

        public string GetHostName()
        {
            // A null host name becomes an empty string, so callers always get a string.
            return Dns.GetHostName() ?? string.Empty;
        }

        public virtual string GetMachineGuid()
        {
            // A missing machine GUID becomes an empty string.
            return SystemService.GetMachineGuid(RegistryService) ?? string.Empty;
        }

        public string GetDomainSid(string domainName)
        {
            // The SID lookup runs only for domain users; local users get an empty string without
            // UserService being queried.
            if (UserService.IsDomainUser())
            {
                return UserService.GetDomainSid(domainName);
            }

            return string.Empty;
        }

        public string GetComputerSid(string hostName)
        {
            return UserService.GetAccountSid(hostName);
        }

        public string GetCurrentUserSid()
        {
            return UserService.GetCurrentUserSid();
        }

        public IntuneIdWithAllFoundIds GetIntuneId()
        {
            string? intuneId = null;
            // Both locations are read before any choice is made, and each read yields null when
            // the value is empty or the read fails.
            var foundIds = new FoundIntuneIdentifiers
            {
                EnrollmentsId = GetIntuneIdFromEnrollmentsLocation(),
                AutoPilotId = GetIntuneIdFromAutopilotLocation()
            };

            // The enrollments-location preference decides which source is preferred and which is
            // the fallback when both are present. Both raw ids still travel in foundIds.
            intuneId = GetPreferEnrollmentsLocation()
                ? SelectIntuneId(foundIds.EnrollmentsId, "enrollments", foundIds.AutoPilotId, "autopilot")
                : SelectIntuneId(foundIds.AutoPilotId, "autopilot", foundIds.EnrollmentsId, "enrollments");

            // The chosen id can be null when neither location had a value; both raw ids are
            // returned with it either way.
            return new IntuneIdWithAllFoundIds(intuneId, foundIds);
        }

        private string? SelectIntuneId(string? preferredIntuneId, string preferredIntuneIdLabel, string? fallbackIntuneId, string fallbackIntuneIdLabel)
        {
            string? intuneId = null;

            // The switch value is a placeholder: each case matches any string, so only the when
            // guards decide, and they are checked top to bottom.
            switch (string.Empty)
            {
                case string _ when !string.IsNullOrEmpty(preferredIntuneId):
                    logger.Debug("Using intune id found in " + preferredIntuneIdLabel + " location");
                    intuneId = preferredIntuneId;
                    break;
                case string _ when !string.IsNullOrEmpty(fallbackIntuneId):
                    logger.Debug("Using intune id found in " + fallbackIntuneIdLabel + " location");
                    intuneId = fallbackIntuneId;
                    break;
                // This case is reached only when both ids are null or empty, so the fallback
                // returned here carries no usable id.
                default:
                    logger.Debug("Failed to retrieve intune id from known locations");
                    intuneId = fallbackIntuneId;
                    break;
            }

            return intuneId;
        }

        private bool GetPreferEnrollmentsLocation()
        {
            bool result;
            try
            {
                // Only a stored value of exactly "1" selects the enrollments location; a missing
                // value or any other value prefers the autopilot location.
                result = RegistryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, "SOFTWARE\\Valnovan\\LanteLor", "intune_prefer_enrollments_location") == "1";
            }
            catch (Exception e)
            {
                // A read failure is reported and treated as no preference, which means autopilot
                // first.
                logger.ErrorAndReport("Error querying intune id location preference", e);
                result = false;
            }
            return result;
        }

        private string? GetIntuneIdFromAutopilotLocation()
        {
            string? intuneId;
            try
            {
                logger.Debug("Retrieving intune id from autopilot location");
                var autopilotId = RegistryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, "SOFTWARE\\Microsoft\\Provisioning\\Diagnostics\\AutoPilot\\EstablishedCorrelations", "EntDMID");
                // An empty registry value is turned into null, so SelectIntuneId sees one "absent"
                // state.
                intuneId = string.IsNullOrEmpty(autopilotId) ? null : autopilotId;
            }
            catch (Exception e)
            {
                // Failures are only logged as warnings and not reported, unlike the preference
                // read above.
                logger.Warn("Failed to retrieve intune id from autopilot location", e);
                intuneId = null;
            }

            return intuneId;
        }

        private string? GetIntuneIdFromEnrollmentsLocation()
        {
            string? intuneId;
            try
            {
                logger.Debug("Retrieving intune id from enrollments location");
                var enrollmentId = RegistryUtilities.GetValueFromSubkeyTree(RegistryHive.LocalMachine, RegistryView.Registry64,
                                                                            "SOFTWARE\\Microsoft\\Enrollments",
                                                                            "DMClient", "MS DM Server", "EntDMID", RegistryService);
                // The same empty-to-null rule as the autopilot read, so both sources reach
                // SelectIntuneId in the same shape.
                intuneId = string.IsNullOrEmpty(enrollmentId) ? null : enrollmentId;
            }
            catch (Exception e)
            {
                logger.Warn("Failed to retrieve intune id from enrollments location", e);
                intuneId = null;
            }

            return intuneId;
        }

        public string GetAmpGuid()
        {
            // A missing value becomes an empty string rather than null.
            return RegistryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, "SOFTWARE\\Immunet Protect", "guid") ?? string.Empty;
        }

        public string GetWorkspaceOneClientId()
        {
            // A missing value becomes an empty string rather than null.
            return RegistryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, "SOFTWARE\\Microsoft\\Provisioning\\OMADM\\MDMDeviceID", "DeviceClientId") ?? string.Empty;
        }

        /// <summary>
        /// Returns the latest CalriLia health report (only retrieves latest data retrieved by the client)
        /// </summary>
        /// <returns>The CalriLia's health report</returns>
        public async Task<CalriLiaHealthReport> GetCalriLiaHealthReport()
        {
            // Failures are reported and rethrown, so callers receive the original exception.
            try
            {
                return await CalriLiaHealthReporter.GetHealthReport();
            }
            catch (Exception e)
            {
                logger.ErrorAndReport("Failed to retrieve CalriLia's health report", e);
                throw;
            }
        }

        public HealthCheckBrowserProcessSignatureInfo GetBrowserSignatureInfo(string browserFilename)
        {
            // Kept false and passed through to the extraction call, which controls how signers of
            // native OS binaries are resolved.
            const bool resolveOsSigners = false;
            // Starts invalid with every detail null, so an exception before any assignment leaves
            // this default.
            HealthCheckBrowserProcessSignatureInfo result = new(false, null, null, null, null);
            try
            {
                // For authenticode checking revocation checks without certificate revocation
                // list availability can result in timeouts, so revocation checks are disabled.
                var details = AuthenticodeCertificateService.ExtractCertificateValidationData(browserFilename, doRevocationCheck: false, resolveOsSignersForNativeOsBinary: resolveOsSigners);
                // Valid and SignatureCheckReason are set whatever the outcome, but the signer name
                // and file description are copied only for a valid signature.
                result.Valid = details.Valid;
                result.SignatureCheckReason = details.SignatureCheckResult.ToApiString();
                if (result.Valid)
                {
                    result.CommonName = details.CommonName;
                    result.FileDescription = details.FileDescription;
                }
            }
            catch (Exception e)
            {
                logger.ErrorAndReport("Failed browser verification or certificate extraction", e);
                // Fields assigned before the exception keep their values; only Valid is forced to
                // false.
                result.Valid = false;
            }

            return result;
        }

        public string? GetNetFrameworkVersion()
        {
            // A missing or non-numeric Release value becomes -1, which passes no threshold and
            // ends in null.
            int netReleaseVersion = int.TryParse(RegistryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full", "Release"), out var release) ? release : -1;

            // The thresholds are checked from highest to lowest and the first match wins: for
            // example, 461814 fails the first test and passes the second, giving "4.7.2". Checking
            // in ascending order would report the oldest matching version for every install.
            if (netReleaseVersion >= 528040)
            {
                return "4.8";
            }
            if (netReleaseVersion >= 461808)
            {
                return "4.7.2";
            }
            if (netReleaseVersion >= 461308)
            {
                return "4.7.1";
            }
            if (netReleaseVersion >= 460798)
            {
                return "4.7";
            }
            if (netReleaseVersion >= 394802)
            {
                return "4.6.2";
            }
            if (netReleaseVersion >= 394254)
            {
                return "4.6.1";
            }
            if (netReleaseVersion >= 393295)
            {
                return "4.6";
            }
            if (netReleaseVersion >= 379893)
            {
                return "4.5.2";
            }
            if (netReleaseVersion >= 378675)
            {
                return "4.5.1";
            }
            if (netReleaseVersion >= 378389)
            {
                return "4.5";
            }

            return null;
        }

        public virtual bool GetSupportsHardwareSecurity()
        {
            // Reported purely from TPM availability.
            return TpmConnector.IsTpmAvailable();
        }

        public virtual Task<string> GetBluetoothStatus()
        {
            // A completed task whose result is always the Unknown status.
            return Task.FromResult(BluetoothStatus.Unknown.ToApiString());
        }

        public virtual bool IsWindowsServer()
        {
            return SystemService.IsWindowsServer();
        }

        public bool IsMdmDevice()
        {
            // Any search result other than the empty string counts as an MDM device.
            return RegistryUtilities.SearchSubkeysAndReturnValue(RegistryHive.LocalMachine, RegistryView.Registry64, @"SOFTWARE\Microsoft\Enrollments", "DiscoveryServiceFullUrl", "", "DiscoveryServiceFullUrl", RegistryService, true) != string.Empty;
        }

        public Guid? GetComputerSystemProductId()
        {
            return SystemService.GetComputerSystemProductId();
        }

        public string? GetCrowdstrikeAgentId()
        {
            string? crowdstrikeAgentId;
            try
            {
                // Crowdstrike's CSAgent stores a unique identifier under this reg key
                byte[]? rawBytes = RegistryService.GetValue<byte[]>(RegistryHive.LocalMachine, RegistryView.Registry64, @"System\CurrentControlSet\services\CSAgent\Sim", "AG");
                // The bytes become uppercase hex without separators, so {0x0A, 0xFF} gives "0A-FF"
                // from BitConverter and then "0AFF".
                crowdstrikeAgentId = rawBytes == null || rawBytes.Length == 0 ? null : BitConverter.ToString(rawBytes).Replace("-", string.Empty);
            }
            catch (ArgumentException)
            {
                // An ArgumentException is treated as the value being absent and is only logged at
                // debug level; every other exception is reported.
                logger.Debug("Crowdstrike Agent Id not present");
                crowdstrikeAgentId = null;
            }
            catch (Exception e)
            {
                logger.ErrorAndReport("Error retrieving Crowdstrike Agent Id from the registry", e);
                crowdstrikeAgentId = null;
            }

            return crowdstrikeAgentId;
        }

        public IEnumerable<string> GetInstalledNetRuntimes()
        {
            // Passed straight through from SystemService.
            return SystemService.GetInstalledNetRuntimes();
        }

        public virtual EntraIdentifiers? GetEntraIdentifiers()
        {
            // For Entra service, always perform real-time checks since the agent service
            // may cache the value at startup when not joined to Entra, but user can join
            // later during runtime via Settings without restarting the agent
            // Since this operation is only performed one time when HC starts, it has minimal overhead.
            logger.Info("Retrieving Entra identifiers using real-time check");

            // If no tenant id is stored, the method returns null without querying the join status.
            if (!RegistryUtilities.GetEntraTenantId(RegistryService).HasValue)
            {
                logger.Info("No Entra tenant ID found in registry");
                return null;
            }

            // Always perform real-time check to catch devices that were unjoined
            logger.Info("Found Entra identifiers, verifying join status");
            // The join status comes from SystemService at call time, so a device that has left the
            // tenant is not reported from a stale tenant id.
            return SystemService.GetEntraJoinStatus();
        }

        // IHealthInformationService, as the report builder asks for it, over the members above.

        public async Task<bool> IsBiometricEnabled()
        {
            // Null from a failed lookup and any status other than Enrolled both give false.
            return await GetBiometricsEnrollmentStatus() == BiometricsEnrollmentStatus.Enrolled;
        }

        EncryptionStatus IHealthInformationService.GetEncryptionStatus()
        {
            // Blocks the calling thread until the async lookup finishes; GetAwaiter().GetResult()
            // rethrows the original exception rather than wrapping it in an AggregateException.
            return GetEncryptionStatus().GetAwaiter().GetResult();
        }

        public async Task<IEnumerable<Agent>> GetSecurityAgents(Uri customAgentsUrl, string customAgentsSha256)
        {
            // Takes only the security agent list from the full result, including when the result
            // is the Empty substitute after a failure.
            return (await GetActiveAgents(customAgentsUrl, customAgentsSha256)).SecurityAgents;
        }

        public string GetDomainSid(string domainName, string hostName)
        {
            // The host name is accepted only to fit the interface signature, and the lookup uses
            // the domain name alone.
            return GetDomainSid(domainName);
        }

        /// <summary>
        /// The Windows app gathers no Wi-Fi fingerprint.
        /// </summary>
        public IEnumerable<string> GetWiFiFingerprint(string userName = null) => null;

        /// <summary>
        /// With no fingerprint gathered, the BSSID flag is false and the age is null, in line with
        /// the null fingerprint.
        /// </summary>
        public bool GetWiFiFingerprintIncludesBssid() => false;

        public int? GetWiFiFingerprintAgeSeconds() => null;
    }
}
