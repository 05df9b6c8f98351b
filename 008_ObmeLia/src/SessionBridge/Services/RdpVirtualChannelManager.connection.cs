using System;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Utilities;
using Polly;

namespace ObmeLia.SessionBridge.Services
{
    public partial class RdpVirtualChannelManager
    {
        /// <summary>
        /// Cancels the in-flight connect attempt (if any) without touching the connect gate.
        /// </summary>
        private void CancelCurrentAttempt()
        {
            lock (_stateLock)
            {
                // This does not dispose or replace the source. The gated sequence that runs next
                // does both while it holds the gate.
                _connectCts?.Cancel();
            }
        }

        /// <summary>
        /// Shared plumbing for the connect sequences: takes the connect gate and, when the manager is not disposed and
        /// <paramref name="isEligible"/> holds, cancels any in-flight connect, builds a fresh cancellation source, closes
        /// any existing channel and runs the connect sequence.
        /// </summary>
        private async Task RunGatedReconnectSequenceAsync(Func<bool> isEligible, string reason)
        {
            // No token is passed, so a sequence queued behind a long retry run waits until that
            // run ends or is canceled.
            await _connectGate.WaitAsync();
            try
            {
                CancellationTokenSource connectCts;

                lock (_stateLock)
                {
                    // isEligible runs while _stateLock is held, so the delegate must not take the
                    // lock or call SetState.
                    if (_isDisposed || !isEligible())
                    {
                        _logger.Debug($"Skipping connect sequence ('{reason}'); not eligible in state '{_state}'");
                        return;
                    }

                    // Supersede whatever connect attempt is currently running (e.g. an in-flight retry loop).
                    _connectCts?.Cancel();
                    // Safe because the old sequence that used this source has already left the
                    // gate, since only one holder is allowed at a time.
                    _connectCts?.Dispose();
                    _connectCts = new CancellationTokenSource();
                    connectCts = _connectCts;
                }

                _logger.Debug($"{reason}; closing the DVC channel before (re)opening");
                // The old channel is always closed first, even on a fresh connect, so OpenChannel
                // never runs on top of a channel that is already open.
                await _channelService.CloseChannelAsync();

                var ct = connectCts.Token;
                await RunConnectSequenceAsync(ct);
            }
            finally
            {
                _connectGate.Release();
            }
        }

        /// <summary>
        /// One connect attempt: run the retry pipeline around <see cref="IRdpVirtualChannelService.OpenChannel"/>
        /// and move to <see cref="RdpVirtualChannelManagerState.Open"/> on success.
        /// </summary>
        private async Task RunConnectSequenceAsync(CancellationToken ct)
        {
            try
            {
                var opened = await _connectionRetryPipeline.ExecuteAsync(
                    cancellationToken => OpenChannelAttemptAsync(cancellationToken),
                    ct);

                if (!opened)
                {
                    _logger.Error("Exhausted retries opening DVC channel");
                    // Passing ct drops this transition if a newer connect or close has already
                    // superseded the attempt. Without it, a stale result could overwrite a newer
                    // state.
                    SetState(RdpVirtualChannelManagerState.Closed, ct);
                    return;
                }

                SetState(RdpVirtualChannelManagerState.Open, ct);
                _logger.Info("DVC channel opened successfully");
            }
            catch (OperationCanceledException)
            {
                // The state is left unchanged on purpose, because whoever canceled the attempt
                // owns the next transition.
                _logger.Debug("DVC connect sequence canceled");
            }
            catch (Exception ex)
            {
                _logger.Error($"Exhausted retries opening DVC channel: {ex.Message}", ex);
                SetState(RdpVirtualChannelManagerState.Closed, ct);
            }
        }

        /// <summary>
        /// Single open attempt run inside the retry pipeline; a failed open or an exception moves the state to
        /// <see cref="RdpVirtualChannelManagerState.Retrying"/>.
        /// </summary>
        private ValueTask<bool> OpenChannelAttemptAsync(CancellationToken token)
        {
            // Checked before the state is set to Opening, so a canceled attempt never reports
            // Opening.
            token.ThrowIfCancellationRequested();
            SetState(RdpVirtualChannelManagerState.Opening, token);

            try
            {
                bool result = _channelService.OpenChannel();
                if (!result)
                {
                    _logger.Warn("Failed to open DVC channel");
                    SetState(RdpVirtualChannelManagerState.Retrying, token);
                }
                return new ValueTask<bool>(result);
            }
            catch (Exception ex)
            {
                _logger.Warn($"Failed to open DVC channel: {ex.Message}");
                SetState(RdpVirtualChannelManagerState.Retrying, token);
                // The exception is rethrown so the retry pipeline can decide whether to retry it.
                // If the pipeline gives up, RunConnectSequenceAsync catches it and sets Closed.
                throw;
            }
        }
    }
}
