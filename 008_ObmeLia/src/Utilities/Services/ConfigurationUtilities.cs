using ObmeLia.Configuration;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services;
public class ConfigurationUtilities
{
    private static ILog _logger = LogManager.GetLogger<ConfigurationUtilities>();

    /// <summary>
    /// The root-owned directory the Linux agent keeps its local data in (salts, TPM handles).
    /// </summary>
    public static string LinuxUnsandboxedDataDir => Constants.Linux.ConfigurationBasePath;

    /// <summary>
    /// The Linux client options file (e.g. max_persisted_tpm_keys).
    /// </summary>
    public static string LinuxConfigurationFilePath => Constants.Linux.ClientOptionsPath;

    /// <summary>
    /// Empty or unparsable input gives 4, negatives give 4, and values above 8 are clamped to 8.
    /// Zero is accepted as given.
    /// </summary>
    public static int ParseMaxPersistedTpmKeysConfig(string maxPersistedTpmKeysStr)
    {
        if (string.IsNullOrEmpty(maxPersistedTpmKeysStr)) return 4;

        if(!int.TryParse(maxPersistedTpmKeysStr, out var maxPersistedTpmKeys) || maxPersistedTpmKeys < 0)
        {
            _logger.Warn("Configured max_persisted_tpm_keys is not a valid positive number, using the default of 4");
            return 4;
        }

        if(maxPersistedTpmKeys > 8)
        {
            _logger.Warn("Configured max_persisted_tpm_keys is greater than the maximum allowed of 8, using 8");
            return 8;
        }

        return maxPersistedTpmKeys;
    }
}
