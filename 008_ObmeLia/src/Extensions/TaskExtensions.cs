using System;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Logging;

namespace ObmeLia.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Fire-and-forget helper: the type argument only selects the logger and names the task in
        /// the message; faults are logged, never rethrown.
        /// </summary>
        public static void SafeFireAndForget<TTaskSource>(this Task task)
        {
            task.ContinueWith(t =>
            {
                // Redundant with OnlyOnFaulted but harmless; non-faulted continuations never run
                // anyway.
                if (!t.IsFaulted) return;

                LogManager.GetLogger<TTaskSource>().Error($"Async {typeof(TTaskSource).Name} task failed", t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Waits for the <paramref name="valueTask"/> to finish within the <paramref name="timeoutInMillis"/>.
        /// </summary>
        /// <remarks>
        /// The returned task will contain the value from <paramref name="valueTask"/>.
        /// <para>
        /// <c>null</c> will be returned if <paramref name="valueTask"/>
        /// does not complete within <paramref name="timeoutInMillis"/>.
        /// </para><para>
        /// Faulted tasks will throw their inner exception.
        /// </para>
        /// </remarks>
        /// <typeparam name="TValue">The value type.</typeparam>
        /// <param name="valueTask">Task to watch.</param>
        /// <param name="timeoutInMillis">Amount of time in which the task must complete.</param>
        /// <returns>Task with the <typeparamref name="TValue"/> result of the input task.</returns>
        public static async Task<TValue> WaitWithTimeout<TValue>(this Task<TValue> valueTask, long timeoutInMillis) where TValue : class
        {
            // Awaiting a completed task only after the timeout check means a fault surfaces as its
            // inner exception, not an AggregateException.
            var isValid = await valueTask.CompletesWithin(TimeSpan.FromMilliseconds(timeoutInMillis));

            if (!isValid)
            {
                // A timeout and a task that really returned null look the same to the caller.
                return null;
            }

            return await valueTask;
        }

        /// <summary>
        /// Ensures that the <paramref name="valueTask"/> completes without an exception
        /// and finishes within the <paramref name="timeoutInMillis"/>.
        /// </summary>
        /// <remarks>
        /// The returned task will contain the value from <paramref name="valueTask"/>.
        /// <para>
        /// A <see cref="TimeoutException"/> will be thrown if <paramref name="valueTask"/>
        /// does not complete within <paramref name="timeoutInMillis"/>.
        /// </para><para>
        /// Faulted tasks will throw their inner exception.
        /// </para>
        /// </remarks>
        /// <typeparam name="TValue">The value type.</typeparam>
        /// <param name="valueTask">Task to watch.</param>
        /// <param name="timeoutInMillis">Amount of time in which the task must complete.</param>
        /// <param name="operationName">Debug info to identify timed out tasks.</param>
        /// <returns>Task with the <typeparamref name="TValue"/> result of the input task.</returns>
        public static async Task<TValue> TimeoutAfter<TValue>(this Task<TValue> valueTask, int timeoutInMillis, string operationName)
        {
            var isValid = await valueTask.CompletesWithin(TimeSpan.FromMilliseconds(timeoutInMillis));

            if (!isValid)
            {
                // The underlying task keeps running; only the wait is abandoned.
                throw new TimeoutException($"{operationName} did not complete within {timeoutInMillis}ms");
            }

            return await valueTask;
        }

        private static async Task<bool> CompletesWithin(this Task task, TimeSpan timeout)
        {
            CancellationTokenSource cancellationSource = null;
            try
            {
                cancellationSource = new CancellationTokenSource();
                // WhenAny never throws for a faulted task, so faults are deferred to the caller's
                // await.
                var completedTask = await Task.WhenAny(task, Task.Delay(timeout, cancellationSource.Token));
                if (completedTask == task)
                {
                    // Cancels the pending delay so its timer is released once the task wins.
                    cancellationSource.Cancel();
                    return true;
                }
            }
            finally
            {
                // Disposal runs on both the win and the timeout path.
                cancellationSource?.Dispose();
            }

            // Reading the exception marks a later fault as observed, so an abandoned task does not
            // raise UnobservedTaskException.
            task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
            return false;
        }
    }
}
