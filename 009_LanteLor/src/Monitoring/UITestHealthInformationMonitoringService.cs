/*
 * Answers health queries mostly from a prepared HealthCheckUiData snapshot and an IWindowsVersion
 * supplied at construction, so no call inspects the running machine. Synchronous getters return
 * snapshot fields directly, and the asynchronous ones wrap values in already-completed tasks
 * through Task.FromResult. Arguments such as host names, URLs and filenames exist to satisfy the
 * interface and are ignored. Identifier getters reach through the optional Identifiers object with
 * null propagation, so a snapshot without identifiers yields nulls instead of exceptions. Nothing
 * changes after construction, so calls may come in any order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObmeLia.Enums;
using ObmeLia.Health;
using ObmeLia.Health.Identifiers;


namespace LanteLor.Monitoring
{
    public class UITestHealthInformationMonitoringService : IHealthInformationMonitoringService
    {
        /// <summary>
        /// Source of nearly every returned value; it must be non-null, because the getters
        /// dereference it directly and would throw NullReferenceException otherwise.
        /// </summary>
        private readonly HealthCheckUiData _healthCheckUiData;
        private readonly IWindowsVersion _windowsVersion;

        public UITestHealthInformationMonitoringService(HealthCheckUiData healthCheckUiData, IWindowsVersion windowsVersion)
        {
            _healthCheckUiData = healthCheckUiData;
            _windowsVersion = windowsVersion;
        }

        public bool IsStateInitializedForHeartbeat
        {
            get
            {
                // Since all methods pass data from hardcoded values in healthCheckUiData to calling code,
                // we always consider the service to be initialized.
                return true;
            }
        }

        public bool IsStateInitialized
        {
            get
            {
                // Since all methods pass data from hardcoded values in healthCheckUiData to calling code,
                // we always consider the service to be initialized.
                return true;
            }
        }

        public string GetApplicationName() => Apps.Client;

        public string GetApplicationVersion() => _healthCheckUiData.ValnovanClientVersion;

        /// <summary>
        /// The hostName argument is ignored; when Identifiers is null this returns null, as do the
        /// other getters that use ?. on Identifiers.
        /// </summary>
        public string GetComputerSid(string hostName) => _healthCheckUiData.Identifiers?.ComputerSid;

        public string GetCurrentUserSid() => _healthCheckUiData.Identifiers?.UserSid;

        public string GetDeviceName() => _healthCheckUiData.DeviceName;

        public string GetDomainDnsName() => _healthCheckUiData.DomainName;

        public string GetDomainSid(string domainName) => _healthCheckUiData.Identifiers?.DomainSid;

        public string GetHostName() => _healthCheckUiData.HostName;

        public string GetNetFrameworkVersion() => _healthCheckUiData.NetFrameworkVersion;

        /// <summary>
        /// Builds a new result on each call; when Identifiers is null, both constructor arguments
        /// are null.
        /// </summary>
        public IntuneIdWithAllFoundIds GetIntuneId() => new IntuneIdWithAllFoundIds(
            _healthCheckUiData.Identifiers?.IntuneId,
            _healthCheckUiData.Identifiers?.FoundIntuneIdentifiers
        );

        public string GetMachineGuid() => _healthCheckUiData.Identifiers?.MachineGuid;

        public string GetOperatingSystem() => _healthCheckUiData.OperatingSystem;

        public string GetOperatingSystemBuildVersion() => _healthCheckUiData.OSBuildVersion;

        public string GetOperatingSystemEdition() => _healthCheckUiData.OSEdition;

        public IWindowsVersion GetOperatingSystemVersion() => _windowsVersion;

        public string GetDistroName() => _healthCheckUiData.DistroName;

        /// <summary>
        /// Both arguments are ignored. The second agent list is passed as an explicitly typed null,
        /// AiAgents falls back to an empty array so that sequence is never null, and the three
        /// trailing numeric arguments are zero.
        /// </summary>
        public Task<ActiveAgentsResult> GetActiveAgents(Uri customAgentsUrl, string customAgentsSha256)
        {
            return Task.FromResult(new ActiveAgentsResult(
                _healthCheckUiData.SecurityAgents,
                (IEnumerable<Agent>)null,
                _healthCheckUiData.AiAgents ?? Array.Empty<AiAgent>(),
                0,
                0,
                0
            ));
        }

        public string GetUniqueSystemId() => _healthCheckUiData.DeviceId;

        public Task<BiometricsEnrollmentStatus?> GetBiometricsEnrollmentStatus() => Task.FromResult(
            _healthCheckUiData.BiometricsEnrollmentStatus
        );

        public Task<EncryptionStatus> GetEncryptionStatus() => Task.FromResult(new EncryptionStatus(
                _healthCheckUiData.IsEncryptionEnabled,
                _healthCheckUiData.IsEncryptionSupported
        ));

        public bool IsFirewallEnabled() => _healthCheckUiData.IsFirewallEnabled;

        /// <summary>
        /// checkOnline is ignored, and GetValueOrDefault turns an unset snapshot value into false,
        /// so this method cannot report unknown, unlike IsOperatingSystemAutomaticUpdatesEnabled,
        /// which passes null through.
        /// </summary>
        public Task<bool> IsOperatingSystemUpToDate(bool checkOnline)
        {
            return Task.FromResult(_healthCheckUiData.IsOperatingSystemUpToDate.GetValueOrDefault());
        }

        public bool? IsOperatingSystemAutomaticUpdatesEnabled() => _healthCheckUiData.IsOsAutoUpdateEnabled;

        /// <summary>
        /// usedRealTimeCheck is always set to false and browserProcessOwner is ignored; the
        /// nullable snapshot value is returned unchanged, so null stays null.
        /// </summary>
        public bool? IsPasswordSet(out bool usedRealTimeCheck, string browserProcessOwner = null)
        {
            usedRealTimeCheck = false;
            return _healthCheckUiData.IsPasswordSet;
        }

        /// <summary>
        /// Delegates to the out overload and discards the flag, so both overloads return the same
        /// value.
        /// </summary>
        public bool? IsPasswordSet(string browserProcessOwner = null)
        {
            return IsPasswordSet(out _, browserProcessOwner);
        }

        public bool IsScreenLockEnabled() => _healthCheckUiData.IsScreenLockEnabled;

        public bool IsVirtualMachine() => _healthCheckUiData.IsVirtualMachine;

        public int SecondsBeforeScreenLock() => _healthCheckUiData.SecondsBeforeScreenLock;

        public string GetAmpGuid() => _healthCheckUiData.Identifiers?.AmpGuid;

        public string GetWorkspaceOneClientId() => _healthCheckUiData.Identifiers?.WorkspaceOneClientId;

        public Task<CalriLiaHealthReport> GetCalriLiaHealthReport()
        {
            return Task.FromResult(_healthCheckUiData.CalriLiaHealthReport);
        }

        public bool GetSupportsHardwareSecurity() => _healthCheckUiData.SupportsHardwareSecurity;

        /// <summary>
        /// Returns the same result for any filename: false followed by four nulls, built fresh on
        /// each call.
        /// </summary>
        public HealthCheckBrowserProcessSignatureInfo GetBrowserSignatureInfo(string browserFilename)
        {
            return new HealthCheckBrowserProcessSignatureInfo(
                false,
                null,
                null,
                null,
                null
            );
        }

        public Task<string> GetBluetoothStatus()
        {
            // We want to test the case where the API fails to determine status.
            return Task.FromResult(BluetoothStatus.Unknown.ToApiString());
        }

        public bool IsWindowsServer() => _healthCheckUiData.IsWindowsServer;

        public bool IsMdmDevice() => _healthCheckUiData.IsMdmDevice;

        public Guid? GetComputerSystemProductId() => _healthCheckUiData.WindowsComputerSystemProductId;

        public string GetCrowdstrikeAgentId() => _healthCheckUiData.CrowdstrikeAgentId;

        public IEnumerable<string> GetInstalledNetRuntimes() => _healthCheckUiData.InstalledNetRuntimes;

        /// <summary>
        /// There is nothing to load, so the returned task is already complete, and both
        /// initialization properties stay true whether or not this is called.
        /// </summary>
        public Task PopulatePersistentState()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Owns no resources; the injected snapshot and version objects are not disposed here.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Always null, so callers must cope with absent Entra identifiers.
        /// </summary>
        public EntraIdentifiers GetEntraIdentifiers() => null;
    }
}
