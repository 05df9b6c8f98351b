/*
 * Wraps System.Threading.Mutex behind IMutex. A parameterless instance holds no mutex, so it is
 * only useful for calling OpenExisting, which returns a wrapper that can wait and release.
 */
using System;
using System.Threading;

namespace ObmeLia.Extensions;

public class MutexAdapter : IMutex
{
    private readonly Mutex mutex;

    public MutexAdapter()
    {
    }

    public MutexAdapter(Mutex m)
    {
        mutex = m;
    }

    public IMutex OpenExisting(string name)
    {
        return new MutexAdapter(Mutex.OpenExisting(name));
    }

    public bool WaitOne(TimeSpan timeout)
    {
        return mutex.WaitOne(timeout);
    }

    public void ReleaseMutex()
    {
        mutex.ReleaseMutex();
    }
}
