using ObmeLia.Configuration;
using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.WiFi
{
    /// <summary>
    /// Scans for the Wi-Fi networks in reach in the background, first shortly after start and then
    /// at a fixed interval, and keeps the result in the health data cache. A failed scan is logged
    /// and the next one still runs.
    /// </summary>
    public class WiFiScanner
    {
        private static readonly ILog logger = LogManager.GetLogger<WiFiScanner>();

        private readonly IWiFiService _wiFiService;
        private readonly IHealthDataCache _healthDataCache;
        private ITimer _timer;

        public WiFiScanner(IWiFiService wiFiService, IHealthDataCache healthDataCache, ITimer timer)
        {
            _wiFiService = wiFiService;
            _healthDataCache = healthDataCache;
            _timer = timer;
        }

        public void StartBackgroundScan()
        {
            _timer.Interval = Constants.WiFi.InitialScanIntervalInMillis;
            _timer.AutoReset = false;
            _timer.Elapsed += OnElapsedTime;
            _timer.Start();
        }

        public void Stop()
        {
            _timer?.Stop();
            _timer?.Dispose();
            _timer = null;
        }

        private async void OnElapsedTime(object sender, System.Timers.ElapsedEventArgs e)
        {
            await Scan();
            var timer = _timer;
            if (timer != null)
            {
                timer.Interval = Constants.WiFi.ScanIntervalInMillis;
                timer.Start();
            }
        }

        private async Task Scan()
        {
            try
            {
                var networks = (await _wiFiService.ScanForAvailableNetworks()).ToList();
                _healthDataCache.WiFiFingerprintIncludesBssid = networks.Any(n => !string.IsNullOrEmpty(n.Bssid));
                _healthDataCache.WiFiNetworks = networks;
                logger.Info($"Wi-Fi scan found {networks.Count} network(s)");
            }
            catch (Exception ex)
            {
                logger.Error("Wi-Fi scan failed", ex);
            }
        }
    }
}
