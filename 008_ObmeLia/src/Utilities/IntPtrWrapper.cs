/*
 * Two disposable wrappers. The first pairs a raw handle with a caller-supplied release callback,
 * which Dispose runs only when the handle is neither zero nor -1. The second forwards event
 * subscription, Start, Stop and Dispose to a WMI ManagementEventWatcher behind the
 * IManagementEventWatcher interface.
 */
using System;
using System.Management;

namespace ObmeLia.Utilities
{
    // Wrapper for Windows Handles that will close them when they're no longer in use
    public sealed class IntPtrWrapper : IDisposable
    {

        /// <summary>
        /// -1 is the Win32 INVALID_HANDLE_VALUE, which IsValid treats like zero as no handle.
        /// </summary>
        private static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        public IntPtr Handle { get; }

        public bool IsValid => Handle != IntPtr.Zero && Handle != InvalidHandleValue;

        private readonly Action<IntPtr> release;

        public IntPtrWrapper(IntPtr handle, Action<IntPtr> release)
        {
            Handle = handle;
            this.release = release;
        }

        /// <summary>
        /// No disposed flag is kept, so each call on a valid handle runs release again.
        /// </summary>
        public void Dispose()
        {
            if (!IsValid)
                return;

            release(Handle);
        }

    }

    public class ManagementEventWatcherAdapter : IManagementEventWatcher
    {
        private readonly ManagementEventWatcher _eventWatcher;

        public ManagementEventWatcherAdapter(ManagementEventWatcher eventWatcher)
        {
            _eventWatcher = eventWatcher;
        }

        public event EventArrivedEventHandler EventArrived
        {
            // Handlers attach directly to the wrapped watcher, so removal needs the same delegate
            // instance.
            add { _eventWatcher.EventArrived += value; }
            remove { _eventWatcher.EventArrived -= value; }
        }

        public void Start()
        {
            _eventWatcher.Start();
        }

        public void Stop()
        {
            _eventWatcher.Stop();
        }

        public void Dispose()
        {
            // The null-conditional call means a null watcher fails only in Start, Stop or
            // subscription.
            _eventWatcher?.Dispose();
        }
    }
}
