using NLog;
using System.Linq;

namespace ObmeLia.Logging;

public interface ILogLevelManager
{
    void SetVerboseLogging(bool on);
}

/// <summary>
/// Specifies how a logging config file should be retrieved and used
/// </summary>
public enum ConfigType
{
    /// <summary>
    /// Inline is the zero value, so it is the default ConfigType.
    /// </summary>
    Inline,
    /// <summary>
    /// Retrieved from embedded assembly resource
    /// </summary>
    Embedded,
    /// <summary>
    /// Retrieved from file system
    /// </summary>
    File
}
