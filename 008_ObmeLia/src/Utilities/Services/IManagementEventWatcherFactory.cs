using System.Management;

namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Factory interface for creating ManagementEventWatcher instances with the specified WMI query
    /// </summary>
    public interface IManagementEventWatcherFactory
    {
        /// <summary>
        /// Creates a ManagementEventWatcher for Win32_VolumeChangeEvent events
        /// </summary>
        /// <param name="query">Event query to watch for</param>
        /// <param name="handler">Event handler</param>
        /// <returns>Configured ManagementEventWatcher instance</returns>
        IManagementEventWatcher GetWatcher(EventQuery query, EventArrivedEventHandler handler);
        /// <summary>
        /// Overload that takes an explicit ManagementScope in addition to the query and handler.
        /// </summary>
        IManagementEventWatcher GetWatcher(EventQuery query, EventArrivedEventHandler handler, ManagementScope scope);
    }
}
