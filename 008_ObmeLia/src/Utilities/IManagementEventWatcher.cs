using System;
using System.Management;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Interface for ManagementEventWatcher operations to enable mocking and testing
    /// </summary>
    public interface IManagementEventWatcher : IDisposable
    {
        /// <summary>
        /// Starts watching for events asynchronously
        /// </summary>
        void Start();

        /// <summary>
        /// Stops watching for events
        /// </summary>
        void Stop();

        /// <summary>
        /// Event that occurs when a WMI event is received
        /// </summary>
        event EventArrivedEventHandler EventArrived;
    }
}
