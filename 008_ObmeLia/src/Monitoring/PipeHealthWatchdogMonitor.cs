/*
 * Checks named-pipe health on a one-shot timer. After Start, each elapsed event runs one probe
 * through ProbeAndRecover and then restarts the timer unless Dispose has cancelled the token. A
 * healthy probe resets the failure count, and a second failure in a row calls the fatal action
 * handler. A lock-guarded flag stops probes from overlapping.
 */
namespace ObmeLia.Monitoring;

using System;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ITimer = ObmeLia.Utilities.ITimer;

public class PipeHealthWatchdogMonitor : IContinuousMonitor, IDisposable
{
    private static readonly ILog _logger = LogManager.GetLogger<PipeHealthWatchdogMonitor>();
    private readonly INamedPipeHealthProbe _probe;
    private readonly IFatalActionHandler _fatalAction;
    private readonly ITimer _timer;
    private readonly CancellationTokenSource _cts;
    private readonly object _lock = new();
    /// <summary>
    /// Set back to 0 by any healthy probe.
    /// </summary>
    private int _consecutiveFailures;
    private bool _isStarted;
    private bool _isProbing;
    private bool _isDisposed;

    public PipeHealthWatchdogMonitor(INamedPipeHealthProbe probe, IFatalActionHandler fatalAction, ITimer timer)
    {
        _probe = probe;
        _fatalAction = fatalAction;
        _cts = new CancellationTokenSource();
        _timer = timer;
        // The timer fires once per Start, and the elapsed handler restarts it after the probe
        // ends. A 5-second probe therefore puts the next one about 65 seconds after the last.
        _timer.AutoReset = false;
        _timer.Interval = 60000;
        _timer.Elapsed += OnTimerElapsed;
    }

    public Task Start()
    {
        // The flag is set even if starting the timer throws, so later calls do not retry.
        if (_isStarted)
        {
            return Task.CompletedTask;
        }

        _logger.Info("Starting pipe health watchdog");
        _isStarted = true;

        try
        {
            _timer.Start();
            _logger.Info("Started pipe health watchdog");
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to start pipe health watchdog", ex);
        }

        return Task.CompletedTask;
    }

    private async void OnTimerElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        try
        {
            await ProbeAndRecover();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Error("Unexpected error during pipe health timer event", ex);
        }
        finally
        {
            // Skips rearming after Dispose. ObjectDisposedException covers a disposal that lands
            // between this check and Start.
            if (!_cts.IsCancellationRequested)
            {
                try
                {
                    _timer.Start();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }

    internal async Task ProbeAndRecover()
    {
        lock (_lock)
        {
            // An overlapping call returns at once, without probing or counting a failure.
            if (_isProbing)
            {
                return;
            }

            _isProbing = true;
        }

        try
        {
            var healthy = await _probe.CheckHealthAsync(_cts.Token);

            if (healthy)
            {
                if (_consecutiveFailures > 0)
                {
                    _logger.Info($"Pipe health restored after {_consecutiveFailures} consecutive failure(s)");
                }

                _consecutiveFailures = 0;
            }
            else
            {
                _consecutiveFailures++;
                _logger.Warn($"Pipe health probe failed ({_consecutiveFailures} consecutive failure(s))");

                // Two failures in a row give count 1 (warning) and then count 2 (fatal action). A
                // success in between resets the count.
                if (_consecutiveFailures >= 2)
                {
                    _logger.Error("Pipe health threshold exceeded, triggering fatal action...");
                    _fatalAction.Handle();
                }
            }
        }
        finally
        {
            lock (_lock)
            {
                _isProbing = false;
            }
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;

        _logger.Info("Stopping pipe health watchdog");
        // Cancelling first makes a pending elapsed handler skip the restart and cancels any probe
        // in flight.
        _cts.Cancel();
        _timer.Stop();
        _timer.Elapsed -= OnTimerElapsed;
        _timer.Dispose();
        _cts.Dispose();
        _logger.Info("Stopped pipe health watchdog");
    }
}
