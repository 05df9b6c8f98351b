using Microsoft.Win32;
using ObmeLia.Configuration;
using ObmeLia.DesktopSessions;
using ObmeLia.Enums;
using static ObmeLia.Remediation.RemediationEntities;

namespace ObmeLia.Utilities.Services;

/// <summary>
/// The Windows configuration service: settings an administrator or the user keeps in the registry.
/// </summary>
public class ConfigurationService : IConfigurationService
{
    /// <summary>
    /// A per-machine key under HKLM, shared by all users of the machine.
    /// </summary>
    private const string SessionLogoutCustomersKey = @"SOFTWARE\LanteLor\Customers";

    private readonly IProcessService _processService;
    private readonly IRegistryService _registryService;
    private readonly IAutoUpdaterStateService _autoUpdaterStateService;

    public ConfigurationService(IProcessService processService, IRegistryService registryService, IAutoUpdaterStateService autoUpdaterStateService)
    {
        _processService = processService;
        _registryService = registryService;
        _autoUpdaterStateService = autoUpdaterStateService;
    }

    public bool? GetLaunchAtLogin() => ProcessUtilities.GetLaunchAtLogin(_registryService, _processService);

    public bool? GetVerboseLoggingEnabled() => RegistryUtilities.GetVerboseLoggingEnabled(_registryService);

    public bool? IsEncryptionRowHidden() => !RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Encryption, _registryService);

    public bool? IsFirewallRowHidden() => !RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Firewall, _registryService);

    public bool? IsUpdatesRowHidden() => !RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Updates, _registryService);

    public bool? IsPasswordRowHidden() => !RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Password, _registryService);

    /// <summary>
    /// Any state other than ServiceRunning makes this false. Each call reads the state afresh.
    /// </summary>
    public bool? IsAppUpdaterEnabled() => _autoUpdaterStateService.GetAutoUpdaterState() == AutoUpdaterState.ServiceRunning;

    /// <summary>
    /// Reads the state separately from IsAppUpdaterEnabled, so the two calls can see different
    /// states.
    /// </summary>
    public bool? IsAppUpdaterRemoved() => _autoUpdaterStateService.GetAutoUpdaterState() == AutoUpdaterState.ServiceNotFound;

    /// <summary>
    /// Off when either the administrator or the user has turned desktop sessions off.
    /// </summary>
    public bool? IsDesktopSessionsDisabled() =>
        RegistryUtilities.GetDesktopSessionsDisabledByAdmin(_registryService) || RegistryUtilities.GetDesktopSessionsDisabledByUser(_registryService);

    public void SetDesktopSessionsPreferenceVisibleIfUnset() => RegistryUtilities.SetDesktopSessionsPreferenceVisibleIfUnset(_registryService);

    /// <summary>
    /// Only the service host's name is kept, per customer (akey) and user (ukey).
    /// </summary>
    public void SetSessionLogoutHostname(SessionLogoutData sessionLogoutData)
    {
        // The 64-bit view means 32-bit and 64-bit processes read and write the same key.
        _registryService.SetRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64,
            GetSessionLogoutKey(sessionLogoutData.Akey, sessionLogoutData.Ukey), Constants.Registry.RemoteLogoutHostname, sessionLogoutData.ServiceUri.Host);
    }

    public string GetSessionLogoutHostname(string akey, string ukey)
    {
        // The akey and ukey must match the ones used when the value was set. Returns whatever the
        // registry service gives for a missing value.
        return _registryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64,
            GetSessionLogoutKey(akey, ukey), Constants.Registry.RemoteLogoutHostname);
    }

    public void DeleteSessionLogoutHostname(string akey, string ukey)
    {
        _registryService.DeleteRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, GetSessionLogoutKey(akey, ukey), Constants.Registry.RemoteLogoutHostname);
    }

    /// <summary>
    /// Throws ArgumentException when the key does not exist.
    /// </summary>
    public string[] GetSubkeyNamesOfSessionLogoutKeys(string registryPath)
    {
        return _registryService.GetSubkeyNamesOfTopLevelKey(RegistryHive.LocalMachine, RegistryView.Registry64, registryPath);
    }

    /// <summary>
    /// The raw registry string goes to ParseMaxPersistedTpmKeysConfig, which decides the result
    /// when the value is missing or malformed.
    /// </summary>
    public int GetMaxPersistedTpmKeys()
    {
        return ConfigurationUtilities.ParseMaxPersistedTpmKeysConfig(_registryService.RetrieveSubKeyRegistryValue(
            RegistryHive.LocalMachine, RegistryView.Registry64, Constants.Registry.LocalMachineSubkey, Constants.Registry.MaxPersistedTpmKeys));
    }

    public SsoEmailData GetSsoUserEmail(string akey)
    {
        // Stored per user in HKCU with the default view, unlike the per-machine session logout
        // values.
        var email = _registryService.RetrieveSubKeyRegistryValue(RegistryHive.CurrentUser, RegistryView.Default, GetCustomerKey(akey), Constants.Registry.SsoUserEmail);
        // A missing value and an empty one both yield null.
        return string.IsNullOrEmpty(email) ? null : new SsoEmailData(akey, email);
    }

    public void SetSsoUserEmail(SsoEmailData ssoEmailData)
    {
        _registryService.SetRegistryValue(RegistryHive.CurrentUser, RegistryView.Default, GetCustomerKey(ssoEmailData.Akey), Constants.Registry.SsoUserEmail, ssoEmailData.SsoUserEmail);
    }

    public bool? GetVerboseBluetoothLoggingEnabled() => RegistryUtilities.GetVerboseBluetoothLoggingEnabled(_registryService);

    public IEnumerable<string> GetAllowedAKeys() => RegistryUtilities.GetAllowedAKeys(_registryService);

    public string GetApplicationInstallPath()
    {
        // Searches HKCU uninstall entries for a DisplayName equal to the app name and returns that
        // entry's InstallLocation.
        return RegistryUtilities.SearchSubkeysAndReturnValue(RegistryHive.CurrentUser, RegistryView.Default, RegistryUtilities.UNINSTALL_REGISTRY_64_BIT,
            "DisplayName", Constants.AppName, "InstallLocation", _registryService);
    }

    /// <summary>
    /// For example, akey "A1" and ukey "U2" give SOFTWARE\LanteLor\Customers\A1\Users\U2.
    /// </summary>
    private static string GetSessionLogoutKey(string akey, string ukey) => $@"{SessionLogoutCustomersKey}\{akey}\Users\{ukey}";

    private static string GetCustomerKey(string akey) => $@"{Constants.Registry.LocalUsersCustomersSubkey}\{akey}";
}
