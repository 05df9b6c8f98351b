/*
 * Disposable timer contract with interval, auto-reset, start and stop, and a System.Timers Elapsed
 * event.
 */
using System;

namespace ObmeLia.Utilities
{
    public interface ITimer: IDisposable
    {
        void Start();
        void Stop();
        double Interval { get; set; }
        bool AutoReset { get; set; }
        event System.Timers.ElapsedEventHandler Elapsed;
        bool Enabled { get; }
    }
}
