namespace ObmeLia.Extensions
{
    public static class SemaphoreSlimExtensions
    {
        /// <summary>
        /// Waits for the semaphore and returns a scope that releases it when disposed.
        /// </summary>
        public static async Task<IDisposable> LockAsync(this SemaphoreSlim semaphore)
        {
            await semaphore.WaitAsync().ConfigureAwait(false);
            return new Releaser(semaphore);
        }

        private sealed class Releaser(SemaphoreSlim semaphore) : IDisposable
        {
            public void Dispose() => semaphore.Release();
        }
    }
}
