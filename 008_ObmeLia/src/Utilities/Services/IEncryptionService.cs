namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Service to collect disk encryption information.
    /// Methods will use OS-specific components; i.e. reading files, or executing OS commands.
    /// </summary>
    public interface IEncryptionService
    {
        /// <summary>
        /// On Lindows, queries the presence of the /dev/mapper directory.
        /// On Windows, users WMI
        /// </summary>
        /// <returns></returns>
        bool IsEnabled();
    }
}
