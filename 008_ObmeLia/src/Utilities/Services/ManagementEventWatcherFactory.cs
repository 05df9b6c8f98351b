/*
 * Creates a watcher for a WMI event query, sets a scope only when one is given, attaches the
 * caller's handler and returns the watcher wrapped in an adapter.
 */
using System.Management;
namespace ObmeLia.Utilities.Services
{
    public class ManagementEventWatcherFactory : IManagementEventWatcherFactory
    {
        public IManagementEventWatcher GetWatcher(EventQuery query, EventArrivedEventHandler handler) => GetWatcher(query, handler, null);

        /// <inheritdoc />
        public IManagementEventWatcher GetWatcher(EventQuery query, EventArrivedEventHandler handler, ManagementScope scope)
        {
            var watcher = new ManagementEventWatcher(query);

            // A null scope leaves the watcher's default scope in place.
            if (scope != null)
            {
                watcher.Scope = scope;
            }
            
            watcher.EventArrived += handler.Invoke;

            return new ManagementEventWatcherAdapter(watcher);
        }
    }
}
