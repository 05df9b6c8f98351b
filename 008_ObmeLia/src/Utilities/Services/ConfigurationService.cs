/*
 * Implements the configuration interface for this platform. Most getters return null or an empty
 * array, and the setters and delete method do nothing. Only the persisted TPM key limit comes from
 * real data: it is read from the Linux configuration file through the injected filesystem and
 * serialization services and passed to a shared parser. Because the options are loaded again on
 * each call, file edits take effect on the next query without any cached state.
 */
using System;
using ObmeLia.Configuration;
using ObmeLia.DesktopSessions;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services;

public class ConfigurationService : IConfigurationService
{
    /// <summary>
    /// A single static logger is shared by all instances; it is used only when loading the options
    /// fails.
    /// </summary>
    private static readonly ILog _logger = LogManager.GetLogger<ConfigurationService>();

    private readonly IFilesystemService _fileSystemService;
    private readonly ISerializeService _serializeService;

    public ConfigurationService(IFilesystemService fileSystemService, ISerializeService serializeService)
    {
        _fileSystemService = fileSystemService;
        _serializeService = serializeService;
    }

    public bool? GetUpdatesEnabled()
    {
        return null;
    }

    public bool? GetLaunchAtLogin()
    {
        return null;
    }

    public bool? GetVerboseLoggingEnabled()
    {
        return null;
    }

    public bool? IsEncryptionRowHidden()
    {
        return null;
    }

    public bool? IsFirewallRowHidden()
    {
        return null;
    }

    public bool? IsUpdatesRowHidden()
    {
        return null;
    }

    public bool? IsPasswordRowHidden()
    {
        return null;
    }

    public bool? IsAppRowHidden()
    {
        return null;
    }

    public bool? IsAppUpdaterEnabled()
    {
        return null;
    }

    public bool? IsAppUpdaterRemoved()
    {
        return null;
    }

    public bool? IsDesktopSessionsDisabled()
    {
        return null;
    }

    public void SetDesktopSessionsPreferenceVisibleIfUnset()
    {
    }

    public void SetSessionLogoutHostname(SessionLogoutData sessionLogoutData)
    {
    }

    public string GetSessionLogoutHostname(string akey, string ukey)
    {
        return null;
    }

    public void DeleteSessionLogoutHostname(string akey, string ukey)
    {
    }

    /// <summary>
    /// Returns an empty array rather than null, so callers can enumerate the result without a null
    /// check.
    /// </summary>
    public string[] GetSubkeyNamesOfSessionLogoutKeys(string registryPath)
    {
        return Array.Empty<string>();
    }

    public int GetMaxPersistedTpmKeys()
    {
        // Hands the raw MaxPersistedTpmKeys value to ConfigurationUtilities for parsing. This
        // works the same whether the options came from the file or from a default
        // LinuxClientOptions.
        return ConfigurationUtilities.ParseMaxPersistedTpmKeysConfig(LoadClientOptions().MaxPersistedTpmKeys);
    }

    /// <summary>
    /// Never throws from reading or deserializing. A missing file and any read or parse exception
    /// both produce a freshly constructed LinuxClientOptions, so callers always get an object.
    /// </summary>
    private LinuxClientOptions LoadClientOptions()
    {
        // The existence check comes first so that an absent file gives defaults without logging an
        // error.
        if (!_fileSystemService.FileExists(ConfigurationUtilities.LinuxConfigurationFilePath))
        {
            return new LinuxClientOptions();
        }
        try
        {
            byte[] data = _fileSystemService.ReadAllBytes(ConfigurationUtilities.LinuxConfigurationFilePath);
            return _serializeService.ReadObjectFromBytes<LinuxClientOptions>(data);
        }
        catch (Exception ex)
        {
            _logger.Error("Error loading client options, using default configuration", ex);
            return new LinuxClientOptions();
        }
    }

    public SsoEmailData GetSsoUserEmail(string akey)
    {
        return null;
    }

    public void SetSsoUserEmail(SsoEmailData ssoEmailData)
    {
    }

    public bool? GetVerboseBluetoothLoggingEnabled()
    {
        return null;
    }
}
