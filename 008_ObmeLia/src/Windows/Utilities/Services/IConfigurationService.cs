namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// The settings only the Windows app has.
    /// </summary>
    public partial interface IConfigurationService
    {
        /// <summary>
        /// The akeys an administrator allows, or null when that policy is not configured.
        /// </summary>
        IEnumerable<string> GetAllowedAKeys();

        /// <summary>
        /// Where the app is installed for the current user, or an empty string if it is not.
        /// </summary>
        string GetApplicationInstallPath();
    }
}
