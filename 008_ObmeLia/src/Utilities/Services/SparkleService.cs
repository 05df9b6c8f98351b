/*
 * Serializes update checks so that only one check's callbacks are registered with the client at a
 * time. Each Check method starts a thread-pool task that first takes a single-slot static
 * semaphore, then registers error, found and not-found callbacks, then starts the native check.
 * Whichever callback fires runs the caller's action (through the Dispatcher when one is given),
 * clears all three registrations and releases the semaphore, which lets the next waiting check
 * proceed. The configuration methods pass straight through to the client.
 */
using ObmeLia.Logging;
using ObmeLia.WinSparkle;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ObmeLia.Utilities.Services
{
    public class SparkleService : ISparkleService
    {
        private IWinSparkleClient WinSparkleClient;
        private IRegistryService RegistryService;
        private static readonly ILog logger = LogManager.GetLogger<SparkleService>();
        /// <summary>
        /// Static and single-slot: a check holds it from before its callbacks are registered until
        /// one of those callbacks releases it, so a second check waits on its pool thread instead
        /// of overwriting the first one's callbacks.
        /// </summary>
        private static SemaphoreSlim UpdateCheckCallbackSemaphore;

        /// <summary>
        /// Each field mirrors what was last handed to the native side; holding the delegate here
        /// keeps it reachable by the garbage collector while native code may still call it through
        /// its marshaled pointer.
        /// </summary>
        private Action CurrentErrorCallback;
        private Action CurrentValidUpdateCallback;
        private Action CurrentNoUpdateCallback;

        public SparkleService(IWinSparkleClient winSparkleClient, IRegistryService registryService)
        {
            WinSparkleClient = winSparkleClient;
            RegistryService = registryService;
            // Count 1 of max 1: the first Wait passes at once, and later ones block until a
            // Release.
            UpdateCheckCallbackSemaphore = new SemaphoreSlim(1, 1);
        }

        public void InitializeSparkle() => WinSparkleClient.init();

        public void CleanupSparkle() => WinSparkleClient.cleanup();

        public void SetAppcastUrl(string url) => WinSparkleClient.set_appcast_url(url);

        public void SetAutomaticCheckForUpdates(int state) => WinSparkleClient.set_automatic_check_for_updates(state);

        public void SetUpdateCheckInterval(int seconds) => WinSparkleClient.set_update_check_interval(seconds);

        public void SetECDSAPubPem(string key) => WinSparkleClient.set_ecdsa_pub_pem(key);

        public int GetAutomaticCheckForUpdates() => WinSparkleClient.get_automatic_check_for_updates();

        public int GetUpdateCheckInterval() => WinSparkleClient.get_update_check_interval();

        public long GetLastCheckTime() => WinSparkleClient.get_last_check_time();

        /// <summary>
        /// UI checking is handled by the library.
        /// </summary>
        public Task CheckUpdateWithUI(Action validUpdateCallback = null, Action noUpdateCallback = null, Dispatcher dispatcher = null)
        {
            // A cold task started explicitly, so the semaphore wait blocks a thread-pool thread
            // rather than the caller. The returned task completes when the lambda returns; the
            // found or not-found outcome is reported only through the callbacks.
            Task task = new Task(() =>
            {
                HandleUpdateCheckCallbackSetupAndTeardown(validUpdateCallback, noUpdateCallback, dispatcher);    //logs, resets variables, suspends thread, releases semaphore once done. Every function that uses callbacks should call this.

                // Must run after setup so the native check reports to this call's callbacks rather
                // than to a previous call's.
                WinSparkleClient.check_update_with_ui();
            });

            task.Start();

            return task;
        }

        public Task CheckUpdateWithoutUI(Action validUpdateCallback = null, Action noUpdateCallback = null, Dispatcher dispatcher = null)
        {
            Task task = new Task(() =>
            {
                HandleUpdateCheckCallbackSetupAndTeardown(validUpdateCallback, noUpdateCallback, dispatcher);    //logs, resets variables, suspends thread, releases semaphore once done. Every function that uses callbacks should call this.

                WinSparkleClient.check_update_without_ui();
            });

            task.Start();

            return task;
        }

        /// <summary>
        /// Checks silently unless updates are explicitly disabled in the registry.
        /// </summary>
        public Task CheckUpdateSilently(Action validUpdateCallback = null, Action noUpdateCallback = null, Dispatcher dispatcher = null)
        {
            // When updates are disabled in the registry, this returns an already-finished task
            // without touching the semaphore or callbacks, so neither supplied callback is
            // invoked.
            if (RegistryUtilities.GetUpdatesExplicitlyDisabled(RegistryService))
            {
                return Task.CompletedTask;
            }

            Task task = new Task(() =>
            {
                HandleUpdateCheckCallbackSetupAndTeardown(validUpdateCallback, noUpdateCallback, dispatcher);    //logs, resets variables, suspends thread, releases semaphore once done. Every function that uses callbacks should call this.

                WinSparkleClient.check_update_silently();
            });

            task.Start();

            return task;
        }

        /// <summary>
        /// logs, resets variables, suspends thread, releases semaphore once done. Every function that uses callbacks should call this.
        /// 
        /// UpdateCheckCallbackSemaphore indicates to other threads that thread has finished executing or has been aborted.
        /// </summary>
        private void HandleUpdateCheckCallbackSetupAndTeardown(Action validUpdateCallback = null, Action noUpdateCallback = null, Dispatcher dispatcher = null)
        {
            logger.Debug($"Attempting to retrieve lock on semaphore on thread {Thread.CurrentThread.ManagedThreadId}. Current availability: {SparkleService.UpdateCheckCallbackSemaphore.CurrentCount}");
            // The slot is freed only inside one of the three callbacks below, so this blocks until
            // the earlier check has reported a result or an error.
            UpdateCheckCallbackSemaphore.Wait();
            logger.Debug($"Thread {Thread.CurrentThread.ManagedThreadId} successfully retrieved lock");

            // The error path clears all three registrations and frees the slot but never invokes
            // either caller-supplied action.
            SetUpdateCheckErrorCallback
            (() =>
            {
                try
                {
                    SetUpdateCheckErrorCallback(null);
                    SetDidFindUpdateCallback(null);
                    SetDidNotFindUpdateCallback(null);
                }
                catch (Exception e)
                {
                    logger.Error("An error occurred invoking the update callback.", e);
                }
                finally
                {
                    UpdateCheckCallbackSemaphore.Release();
                    logger.Debug($"Semaphore has been released by thread {Thread.CurrentThread.ManagedThreadId}");
                }
            }
            );

            SetDidFindUpdateCallback
            (
                () =>
                {
                    try
                    {
                        // With a Dispatcher the action runs synchronously on that dispatcher's
                        // thread, and this callback waits for it; otherwise it runs on the thread
                        // that raised the callback. A null action is skipped.
                        if (dispatcher != null && validUpdateCallback != null)
                        {
                            dispatcher.Invoke(validUpdateCallback);
                        }
                        else
                        {
                            validUpdateCallback?.Invoke();
                        }

                        // Clearing happens only after the action returns normally; an exception
                        // skips straight to the log and the finally, which still frees the slot
                        // for the next check.
                        SetUpdateCheckErrorCallback(null);
                        SetDidFindUpdateCallback(null);
                        SetDidNotFindUpdateCallback(null);
                    }
                    catch (Exception e)
                    {
                        logger.Error("An error occurred invoking the update callback.", e);
                    }
                    finally
                    {
                        // Released in the finally rather than in the try so the next check is not
                        // left blocked when the action throws.
                        UpdateCheckCallbackSemaphore.Release();
                        logger.Debug($"Semaphore has been released by thread {Thread.CurrentThread.ManagedThreadId}");
                    }
                }
            );

            SetDidNotFindUpdateCallback
            (
                () =>
                {
                    try
                    {
                        if (dispatcher != null && noUpdateCallback != null)
                        {
                            dispatcher.Invoke(noUpdateCallback);
                        }
                        else
                        {
                            noUpdateCallback?.Invoke();
                        }

                        SetUpdateCheckErrorCallback(null);
                        SetDidFindUpdateCallback(null);
                        SetDidNotFindUpdateCallback(null);
                    }
                    catch (Exception e)
                    {
                        logger.Error("An error occurred invoking the update callback.", e);
                    }
                    finally
                    {
                        UpdateCheckCallbackSemaphore.Release();
                        logger.Debug($"Semaphore has been released by thread {Thread.CurrentThread.ManagedThreadId}");
                    }
                }
            );
        }

        private void SetDidFindUpdateCallback(Action callback)
        {
            // The field write keeps the delegate alive for as long as it is registered; passing
            // null marshals as a null function pointer, clearing the native registration.
            CurrentValidUpdateCallback = callback;
            WinSparkleClient.set_did_find_update_callback(callback);
        }

        private void SetDidNotFindUpdateCallback(Action callback)
        {
            CurrentNoUpdateCallback = callback;
            WinSparkleClient.set_did_not_find_update_callback(callback);
        }

        private void SetUpdateCheckErrorCallback(Action callback)
        {
            CurrentErrorCallback = callback;
            WinSparkleClient.set_error_callback(callback);
        }
    }

}
