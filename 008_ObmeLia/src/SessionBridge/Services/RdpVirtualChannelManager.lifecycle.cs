using System;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Utilities;

namespace ObmeLia.SessionBridge.Services
{
    public partial class RdpVirtualChannelManager
    {
        /// <summary>
        /// Closes the channel and abandons any in-flight connect attempt, so a session that drops mid-retry-loop doesn't
        /// keep trying to open a channel afterwards.
        /// </summary>
        private async Task CloseChannelForAsync(string reason)
        {
            _logger.Debug($"{reason}; closing DVC channel");

            await CloseAndAbandonRetriesAsync();

            _logger.Debug($"{reason}; DVC channel closed");
        }

        /// <summary>
        /// Cancels any in-flight connect attempt, then closes the underlying channel under the connect gate and sets the
        /// state to <see cref="RdpVirtualChannelManagerState.Closed"/>. Does nothing once the manager is disposed.
        /// </summary>
        private async Task CloseAndAbandonRetriesAsync()
        {
            // Cancels before waiting on the gate, for the same reason as in OnRemoteConnect: an
            // active retry loop would otherwise keep the close waiting.
            CancelCurrentAttempt();

            await _connectGate.WaitAsync();
            try
            {
                lock (_stateLock)
                {
                    if (_isDisposed)
                    {
                        return;
                    }
                }

                await _channelService.CloseChannelAsync();
                // No token is passed, so this always applies unless the manager is disposed. Any
                // later stale connect result is dropped by its own canceled token.
                SetState(RdpVirtualChannelManagerState.Closed);
            }
            finally
            {
                _connectGate.Release();
            }
        }

        /// <summary>
        /// Transitions to <paramref name="newState"/> unless the manager is disposed or <paramref name="ct"/> has been
        /// canceled. Takes <see cref="_stateLock"/>.
        /// </summary>
        private void SetState(RdpVirtualChannelManagerState newState, CancellationToken ct = default)
        {
            lock (_stateLock)
            {
                // A canceled token means the caller's attempt has been superseded, so its
                // transitions are discarded without notice.
                if (_isDisposed || ct.IsCancellationRequested)
                {
                    return;
                }

                // No-op when already in the requested state.
                if (_state == newState)
                {
                    return;
                }

                _logger.Debug($"DVC connection state transition: {_state} -> {newState}");
                _state = newState;
            }
        }

        /// <summary>
        /// Determines whether the current session is a remote (RDP) session.
        /// </summary>
        private bool IsRemoteSession()
        {
            bool isRemoteSession = false;
            IntPtr ppBuffer = IntPtr.Zero;
            uint pBytesReturned;

            try
            {
                // -1 is WTS_CURRENT_SESSION.
                int sessionID = -1;

                // The server handle is IntPtr.Zero, meaning the local server. A return of zero
                // means failure, and the error code must be read before any other call can
                // overwrite it.
                if (_win32Wrapper.WTSQuerySessionInformation(
                    IntPtr.Zero,
                    sessionID,
                    WTS_INFO_CLASS.WTSIsRemoteSession,
                    out ppBuffer,
                    out pBytesReturned) == 0)
                {
                    _logger.Error($"Error querying WTSIsRemoteSession. Error code: {_marshalWrapper.GetLastWin32Error()}");
                    return false;
                }

                // The buffer holds a BOOL, so any non-zero value counts as remote.
                isRemoteSession = (_marshalWrapper.ReadInt32(ppBuffer) != 0);
            }
            catch (Exception e)
            {
                _logger.Error("Error determining if session is remote", e);
                isRemoteSession = false;
            }
            finally
            {
                // The buffer is freed on every path, including the early return and any exception.
                if (ppBuffer != IntPtr.Zero)
                {
                    _win32Wrapper.WTSFreeMemory(ppBuffer);
                }
            }

            return isRemoteSession;
        }

        /// <summary>
        /// Determines whether the current session's connect state is WTSActive.
        /// </summary>
        private bool IsSessionActive()
        {
            bool isSessionActive = false;
            IntPtr ppBuffer = IntPtr.Zero;
            uint pBytesReturned;

            try
            {
                if (_win32Wrapper.WTSQuerySessionInformation(
                    IntPtr.Zero,
                    -1,
                    WTS_INFO_CLASS.WTSConnectState,
                    out ppBuffer,
                    out pBytesReturned) != 0)
                {
                    // 0 is WTSActive.
                    isSessionActive = (_marshalWrapper.ReadInt32(ppBuffer) == 0);
                }
                else
                {
                    _logger.Error($"Error querying WTSConnectState. Error code: {_marshalWrapper.GetLastWin32Error()}");
                    isSessionActive = false;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error determining session connect state", e);
                isSessionActive = false;
            }
            finally
            {
                if (ppBuffer != IntPtr.Zero)
                {
                    _win32Wrapper.WTSFreeMemory(ppBuffer);
                }
            }

            return isSessionActive;
        }
    }
}
