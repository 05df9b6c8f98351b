namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// A service for working with the dmidecoce system command.
    /// </summary>
    public interface IDmiDecodeService
    {
        /// <summary>
        /// SMBIOS system UUID as read through the dmidecode command.
        /// </summary>
        string SystemUuid { get; }
    }
}
