using Microsoft.Win32;
using ObmeLia.Configuration;

namespace ObmeLia.Utilities.Services;

/// <summary>
/// The Windows local data store, in the registry: salts per user name under the user's own key,
/// persisted TPM handles machine-wide under Constants.Registry.PersistedTpmKeysRegistryPath.
/// </summary>
public class LocalDataService : ILocalDataService
{
    private readonly IRegistryService registryService;

    public LocalDataService(IRegistryService registryService)
    {
        this.registryService = registryService;
    }

    public string GetSalt(string userName)
    {
        return registryService.RetrieveSubKeyRegistryValue(RegistryHive.CurrentUser, RegistryView.Default, GetUserSubkey(userName), Constants.Registry.PerUserSaltKey);
    }

    public void SaveSalt(string userName, string salt)
    {
        registryService.SetRegistryValue(RegistryHive.CurrentUser, RegistryView.Default, GetUserSubkey(userName), Constants.Registry.PerUserSaltKey, salt);
    }

    /// <summary>
    /// Handles are kept as DWORD values named after the key.
    /// </summary>
    public uint? GetPersistentTpmHandle(string keyName)
    {
        var value = registryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, Constants.Registry.PersistedTpmKeysRegistryPath, keyName);
        return int.TryParse(value, out var handle) ? unchecked((uint)handle) : null;
    }

    public void SavePersistentTpmHandle(string keyName, uint handle)
    {
        registryService.SetRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, Constants.Registry.PersistedTpmKeysRegistryPath, keyName, unchecked((int)handle));
    }

    public void RemovePersistentHandle(string keyName)
    {
        registryService.DeleteRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, Constants.Registry.PersistedTpmKeysRegistryPath, keyName);
    }

    public string[] GetPersistedTpmHandleNames()
    {
        return registryService.GetSubkeyValueNames(RegistryHive.LocalMachine, RegistryView.Registry64, Constants.Registry.PersistedTpmKeysRegistryPath);
    }

    private static string GetUserSubkey(string userName)
    {
        // A null or empty name would give the key of no user, so it is rejected instead.
        if (string.IsNullOrEmpty(userName))
        {
            throw new ArgumentException("Missing browser process owner");
        }

        return Constants.Registry.UserSubkey + @"\" + userName;
    }
}
