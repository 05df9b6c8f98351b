/*
 * Base for a monitor that polls on a timer. Start runs OnStart and one poll, then arms the timer;
 * each elapsed event runs another poll and rearms it, so the gap between polls is counted from the
 * end of the previous one. Errors on the first poll abort startup and dispose the monitor, while
 * later poll errors are only logged.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using ObmeLia.Logging;
using ObmeLia.Monitoring;

namespace ObmeLia.Utilities.Services
{
    public abstract class ContinuousMonitorPoller : IContinuousMonitor, IDisposable
    {
        protected abstract string MonitorName { get; }
        protected abstract void ClearState();
        protected abstract Task OnPoll();

        private readonly ILog logger;
        private readonly ITimer timer;
        /**
         * Constructors
         */
        public ContinuousMonitorPoller(ILog logger, int pollingInterval, ITimer timer = null)
        {
            this.logger = logger;
            this.timer = timer ?? new TimerAdapter();
            // With AutoReset off the timer fires once per Start, so a slow poll is not re-entered;
            // OnTimerElapsed restarts the timer after each poll.
            this.timer.AutoReset = false;
            this.timer.Interval = pollingInterval;
            this.timer.Elapsed += OnTimerElapsed;
        }

        public async Task Start()
        {
            try
            {
                logger.Info("Starting " + MonitorName);
                OnStart();
                await Step(true);
                timer.Start();
                logger.Info("Started " + MonitorName);
            }
            catch (Exception e)
            {
                logger.ErrorAndReport("Could not start ", e);
                // A failed start tears down through Dispose, which also calls OnStop and
                // ClearState.
                Dispose();
            }
        }

        public virtual void Dispose()
        {
            if (timer != null)
            {
                logger.Info("Stopping " + MonitorName);
                OnStop();
                ClearState();

                timer.Stop();
                timer.Elapsed -= OnTimerElapsed;
                timer.Dispose();

                logger.Info("Stopped " + MonitorName);
            }
        }

        private async void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            timer.Stop();
            await Step(false);
            timer.Start();
        }

        private async Task Step(bool intialStep = false)
        {
            try
            {
                await OnPoll();
            } 
            catch (Exception e)
            {
                logger.Error("Could not poll for ", e);
                // Rethrowing only on the first poll lets Start fail, while timer-driven polls keep
                // running after an error.
                if (intialStep) throw;
            }
        }

        protected virtual void OnStart() { }
        protected virtual void OnStop() { }
    }
}
