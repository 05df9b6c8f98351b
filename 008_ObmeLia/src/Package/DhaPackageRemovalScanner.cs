/*
 * Removes the valnovan-device-health package in the background with a one-shot timer.
 * StartBackgroundScan arms the timer with an initial interval. Each OnElapsedTime run asks the
 * package manager service to remove the package and then checks whether it is still installed. If
 * the package remains, or either call throws, the timer is re-armed with the longer removal
 * interval. Once the package is gone, Stop stops and disposes the timer and clears the field. The
 * timer field is the shared state, and it is set up only by StartBackgroundScan.
 */
using ObmeLia.Configuration;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services.Package;

namespace ObmeLia.Package
{
    // This class starts a timer that repeatedly tries to remove the valnovan-device-health package
    // until it is no longer installed.
    public class DhaPackageRemovalScanner
    {
        private static readonly ILog logger = LogManager.GetLogger<DhaPackageRemovalScanner>();

        private readonly IPackageManagerService _packageManagerService;

        private ITimer _timer;

        public DhaPackageRemovalScanner(IPackageManagerService packageManagerService, ITimer timer)
        {
            _packageManagerService = packageManagerService;
            _timer = timer;
        }

        public void StartBackgroundScan()
        {
            logger.Info("Starting valnovan-device-health package scanner");
            if (_timer == null)
            {
                _timer = new TimerAdapter();
            }
            _timer.Interval = Constants.Linux.DhaPackage.InitialRemovalScanIntervalInMillis;
            // The timer fires once per Start, so the next attempt is scheduled only after the
            // handler has finished the current one.
            _timer.AutoReset = false;
            _timer.Elapsed += OnElapsedTime;
            _timer.Start();
        }

        public void Stop()
        {
            if (_timer?.Enabled == true)
            {
                logger.Info("Stopping valnovan-device-health package scanner");
                _timer?.Stop();
                _timer?.Dispose();
                _timer = null;
            }
        }

        public bool IsDhaPresent()
        {
            return _packageManagerService.IsPackageInstalled("valnovan-device-health");
        }

        private void OnElapsedTime(object sender, System.Timers.ElapsedEventArgs e)
        {
            logger.Info("Removing valnovan-device-health package...");
            bool stillPresent;
            try
            {
                _packageManagerService.RemoveDhaPackage();
                stillPresent = IsDhaPresent();
            }
            catch (System.Exception ex)
            {
                logger.Info("Package removal attempt failed: " + ex.Message);
                // A thrown removal or check counts as still present, so the timer is re-armed
                // instead of shut down.
                stillPresent = true;
            }
            if (stillPresent)
            {
                logger.Info("Package still present; will try again later");
                _timer.Stop();
                // Back off to only try again in 1 hour
                _timer.Interval = Constants.Linux.DhaPackage.RemovalScanIntervalInMillis;
                _timer.Start();
            }
            else
            {
                logger.Info("Successfully removed package; shutting down timer");
                Stop();
            }
        }

    }

}
