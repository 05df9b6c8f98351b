namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Service for reading system information from files, for the Linux OS.
    /// </summary>
    /// <remarks>Maybe we'll use this for other OS's in the future. Currently getting some information on Mac via calls to process service.</remarks>
    public interface IPlatformService
    {
        /// <summary>
        /// Distro name, i.e. manjaro, ubuntu, etc.
        /// </summary>
        string DistroName { get; }
        /// <summary>
        /// Distro version. i.e. 22.16.0
        /// </summary>
        string DistroVersion { get; }
    }
}
