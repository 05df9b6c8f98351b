/*
 * Mutex abstraction: open a named one, wait with a timeout, release it.
 */
using System;

namespace ObmeLia.Extensions
{
    public interface IMutex
    {
        IMutex OpenExisting(string name);
        bool WaitOne(TimeSpan timeout);
        void ReleaseMutex();
    }
}
