using System;
using System.Net.Http;
using System.ServiceProcess;
using System.Timers;
using AutoUpdateService.Appcast;
using ObmeLia.Configuration;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace AutoUpdateService
{
    /// <summary>
    /// The auto-update service: checks the appcast every <see cref="Constants.AutoUpdater.UpdateCheckIntervalInMillis"/>
    /// and applies a newer version.
    /// </summary>
    internal class ServiceMain : ServiceBase
    {
        private static readonly ILog Logger = LogManager.GetLogger<ServiceMain>();

        private AutoUpdater _autoUpdater;
        private ITimer _updateTimer;
        private volatile bool _isStopping;

        public ServiceMain()
        {
            ServiceName = Constants.AutoUpdater.ServiceName;
        }

        protected override void OnStart(string[] args)
        {
            Logger.Info("Starting the auto-update service.");
            _isStopping = false;

            var win32Wrapper = new Win32Wrapper();
            var marshalWrapper = new MarshalWrapper();
            var processService = new ProcessService();
            var registryService = new RegistryService();
            var systemService = new SystemService(marshalWrapper, win32Wrapper, new WmiService(), processService, new UserConsentVerifierWrapper());
            _autoUpdater = new AutoUpdater(
                new UpdateService(new HttpClient(), new SerializeService()),
                new FileService(),
                systemService,
                registryService,
                new SignatureChecker(Constants.AutoUpdater.SigningPublicKey),
                processService,
                new AppcastProvider(processService),
                new UpdatePolicy(registryService, systemService),
                new ThreadAdapter());

            // One-shot, started again after each check, so a check that waits for the watchdog never
            // overlaps the next one.
            _updateTimer = new TimerAdapter { Interval = Constants.AutoUpdater.UpdateCheckIntervalInMillis, AutoReset = false };
            _updateTimer.Elapsed += OnUpdateTimerElapsed;
            _updateTimer.Start();
        }

        protected override void OnStop()
        {
            Logger.Info("Stopping the auto-update service.");
            _isStopping = true;
            _updateTimer?.Stop();
        }

        private async void OnUpdateTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                await _autoUpdater.UpdateAsync(Constants.AutoUpdater.FeedUrl);
            }
            finally
            {
                if (!_isStopping)
                {
                    _updateTimer.Start();
                }
            }
        }
    }
}
