using System;
using Microsoft.Win32;

namespace ObmeLia.SessionBridge.Services
{
    public partial class RdpVirtualChannelManager
    {
        /// <summary>
        /// Throws <see cref="ObjectDisposedException"/> if <see cref="Dispose"/> has been called.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(RdpVirtualChannelManager));
            }
        }

        /// <summary>
        /// Unsubscribes from the session-switch and channel events, cancels any in-flight connect attempt and releases
        /// the connect gate. Idempotent.
        /// </summary>
        public void Dispose()
        {
            lock (_stateLock)
            {
                if (_isDisposed)
                {
                    return;
                }

                // Set first and under the lock, so gated sequences and SetState that run
                // concurrently see it and stop.
                _isDisposed = true;

                if (_sessionSwitchHandler != null)
                {
                    // Detached while the lock is still held, so a concurrent Start cannot
                    // subscribe halfway through.
                    SystemEvents.SessionSwitch -= _sessionSwitchHandler;
                    _sessionSwitchHandler = null;
                }
            }

            _channelService.ChannelError -= OnChannelError;
            _channelService.ChannelDisconnected -= OnChannelDisconnected;

            // Cancel, then wait for any in-flight connect under the gate so Dispose doesn't return while a background
            // attempt is still running.
            CancelCurrentAttempt();
            // Blocks the calling thread until the current holder leaves the gate. If this ran on a
            // thread that a gated sequence's continuation needs, it could deadlock.
            _connectGate.Wait();
            try
            {
                lock (_stateLock)
                {
                    _connectCts?.Cancel();
                    _connectCts?.Dispose();
                    _connectCts = null;
                }
            }
            finally
            {
                _connectGate.Release();
            }

            // Disposed after its final release. A sequence still queued on WaitAsync would fault
            // when it later tries to use the gate.
            _connectGate.Dispose();
        }
    }
}
