/*
 * Implements IHealthInformationService for UI tests by returning canned values from one
 * HealthCheckUiData object and an injected IWindowsVersion, without querying the machine.
 * Parameters such as hostName, domainName, browserProcessOwner, userName and checkOnline are
 * ignored, so every call returns the same stored value. The async members wrap their stored values
 * in already-completed tasks.
 */
using ObmeLia.Interfaces.UITesting;
using ObmeLia.Utilities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObmeLia.Health {
	public partial class UITestHealthInformationService : IHealthInformationService {
		HealthCheckUiData HealthCheckUiData;

		IWindowsVersion WindowsVersion;

		public UITestHealthInformationService(HealthCheckUiData healthCheckUiData, IWindowsVersion windowsVersion) {
			this.HealthCheckUiData = healthCheckUiData;
			this.WindowsVersion = windowsVersion;
		}

		public string GetApplicationName() {
			// Fixed name, not taken from the test data.
			return "Device Health UI Testing";
		}

		public string GetApplicationVersion() {
			return HealthCheckUiData.ValnovanClientVersion;
		}

		public string GetComputerSid(string hostName) {
			// The null-conditional makes this return null when the test data has no Identifiers
			// object.
			return HealthCheckUiData.Identifiers?.ComputerSid;
		}

		public string GetDeviceName() {
			return HealthCheckUiData.DeviceName;
		}

		public string GetDomainDnsName() {
			return HealthCheckUiData.DomainName;
		}

		public string GetDomainSid(string domainName, string hostName) {
			return HealthCheckUiData.Identifiers?.DomainSid;
		}

		public string GetHostName() {
			return HealthCheckUiData.HostName;
		}

		public string GetNetFrameworkVersion() {
			return HealthCheckUiData.NetFrameworkVersion;
		}

		public string GetIntuneId() {
			return HealthCheckUiData.Identifiers?.IntuneId;
		}

		public string GetMachineGuid() {
			return HealthCheckUiData.Identifiers?.MachineGuid;
		}

		public string GetOperatingSystem() {
			return HealthCheckUiData.OperatingSystem;
		}

		public string GetOperatingSystemBuildVersion() {
			return HealthCheckUiData.OSBuildVersion;
		}

		public string GetOperatingSystemEdition() {
			return HealthCheckUiData.OSEdition;
		}

		public IWindowsVersion GetOperatingSystemVersion() {
			// Comes from the constructor argument, not from HealthCheckUiData.
			return WindowsVersion;
		}

		public string GetDistroName() {
			return HealthCheckUiData.DistroName;
		}

		public IEnumerable<SecurityAgent> GetSecurityAgents() {
			return HealthCheckUiData.SecurityAgents;
		}

		public string GetUniqueSystemId() {
			return HealthCheckUiData.DeviceId;
		}

		/// <summary>
		/// The completed task carries the stored flag at once; nothing is awaited.
		/// </summary>
		public Task<bool> IsBiometricEnabled() {
			return Task.FromResult<bool>(HealthCheckUiData.IsBiometricEnabled);
		}

		public bool IsEncryptionEnabled() {
			return HealthCheckUiData.IsEncryptionEnabled;
		}

		public bool IsFirewallEnabled() {
			return HealthCheckUiData.IsFirewallEnabled;
		}

		public Task<bool> IsOperatingSystemUpToDate(bool checkOnline) {
			// The stored value is nullable; GetValueOrDefault turns null into false, so unset data
			// reads as not up to date.
			return Task.FromResult(HealthCheckUiData.IsOperatingSystemUpToDate.GetValueOrDefault());
		}

		/// <summary>
		/// Passed through unchanged, so null still means the presence is undetermined.
		/// </summary>
		public bool? IsPasswordSet(string browserProcessOwner = null) {
			return HealthCheckUiData.IsPasswordSet;
		}

		public bool IsScreenLockEnabled() {
			return HealthCheckUiData.IsScreenLockEnabled;
		}

		public bool IsVirtualMachine() {
			return HealthCheckUiData.IsVirtualMachine;
		}

		public int SecondsBeforeScreenLock() {
			return HealthCheckUiData.SecondsBeforeScreenLock;
		}

		/// <summary>
		/// Identifiers is dereferenced directly here, so test data must set it for this method and
		/// the next.
		/// </summary>
		public string GetAmpGuid() {
			return HealthCheckUiData.Identifiers.AmpGuid;
		}

		public string GetWorkspaceOneClientId() {
			return HealthCheckUiData.Identifiers.WorkspaceOneClientId;
		}

		public IEnumerable<string> GetWiFiFingerprint(string userName = null) {
			return HealthCheckUiData.WiFiFingerprint;
		}

		public bool GetWiFiFingerprintIncludesBssid() {
			return HealthCheckUiData.WiFiFingerprintIncludesBssid;
		}

		public int? GetWiFiFingerprintAgeSeconds() {
			return HealthCheckUiData.WiFiFingerprintAgeSeconds;
		}

		public bool GetSupportsHardwareSecurity() {
			return HealthCheckUiData.SupportsHardwareSecurity;
		}
	}
}
