using System.Timers;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// <see cref="ITimer"/> over <see cref="System.Timers.Timer"/>.
    /// </summary>
    public class TimerAdapter : ITimer
    {
        private readonly System.Timers.Timer _timer = new System.Timers.Timer();

        public double Interval
        {
            get => _timer.Interval;
            set => _timer.Interval = value;
        }

        public bool AutoReset
        {
            get => _timer.AutoReset;
            set => _timer.AutoReset = value;
        }

        public bool Enabled => _timer.Enabled;

        /// <summary>
        /// Handlers are attached to the inner timer, which has no synchronizing object, so they run
        /// on thread-pool threads.
        /// </summary>
        public event ElapsedEventHandler Elapsed
        {
            add => _timer.Elapsed += value;
            remove => _timer.Elapsed -= value;
        }

        public void Start() => _timer.Start();

        public void Stop() => _timer.Stop();

        /// <summary>
        /// After Dispose the timer raises no more Elapsed events.
        /// </summary>
        public void Dispose() => _timer.Dispose();
    }
}
