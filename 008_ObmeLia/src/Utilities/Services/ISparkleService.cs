/*
 * Declares the update-check surface the app uses: configuration passthroughs plus three
 * asynchronous checks that report their outcome through optional callbacks, which can be routed
 * through a Dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ObmeLia.Utilities.Services
{
    public interface ISparkleService
    {
        void InitializeSparkle();

        void CleanupSparkle();

        void SetAppcastUrl(string url);

        void SetAutomaticCheckForUpdates(int state);

        void SetUpdateCheckInterval(int seconds);

        void SetECDSAPubPem(string key);

        int GetAutomaticCheckForUpdates();

        int GetUpdateCheckInterval();

        long GetLastCheckTime();

        /// <summary>
        /// With a dispatcher, a supplied callback runs through it; without one, the callback runs
        /// on whichever thread reports the result.
        /// </summary>
        Task CheckUpdateWithUI(Action validUpdateCallback = null, Action noUpdateCallback = null, Dispatcher dispatcher = null);

        Task CheckUpdateWithoutUI(Action validUpdateCallback = null, Action noUpdateCallback = null, Dispatcher dispatcher = null);

        Task CheckUpdateSilently(Action validUpdateCallback = null, Action noUpdateCallback = null, Dispatcher dispatcher = null);
    }
}
