using ObmeLia.Health;

namespace ObmeLia.Utilities.Services;

/// <summary>
/// Service interface for retrieving Windows encryption status
/// </summary>
public interface IWindowsPropertyEncryptionDetectionService
{
    /// <summary>
    /// Gets the Windows property encryption status
    /// </summary>
    /// <returns>WindowsEncryptionStatus indicating the encryption state</returns>
    WindowsEncryptionStatus GetEncryptionStatusFromProperty();
}
