/*
 * Tells whether this is the first process to create a per-user named mutex, and keeps the mutex
 * handle until disposal.
 */
using System;
using System.Threading;

namespace ObmeLia.SingleInstance
{
    public class SingleInstanceApplication : IDisposable
    {
        private readonly Mutex _mutex;
        public bool IsFirstInstance { private init; get; }

        public SingleInstanceApplication(string instanceId)
        {
            var mutexName = instanceId + Environment.UserName;
            // The calling thread gets ownership only when this call creates the mutex.
            _mutex = new Mutex(true, mutexName, out var isFirstInstance);
            IsFirstInstance = isFirstInstance;
        }

        public void Dispose()
        {
            _mutex.Dispose();
        }
    }
}
