using System;
using System.Collections.Generic;
using ObmeLia.WiFi;

namespace ObmeLia.Health
{
    /// <summary>
    /// Keeps the latest Wi-Fi scan in memory for the health checks. Storing networks or a
    /// fingerprint stamps the time of the update.
    /// </summary>
    public class HealthDataCache : IHealthDataCache
    {
        private IEnumerable<string> _wiFiFingerprint;
        private IEnumerable<IWiFiNetwork> _wiFiNetworks = [];

        public IEnumerable<string> WiFiFingerprint
        {
            get => _wiFiFingerprint;
            set
            {
                _wiFiFingerprint = value;
                WiFiFingerprintLastUpdated = DateTime.Now;
            }
        }

        public IEnumerable<IWiFiNetwork> WiFiNetworks
        {
            get => _wiFiNetworks;
            set
            {
                _wiFiNetworks = value;
                WiFiFingerprintLastUpdated = DateTime.Now;
            }
        }

        public bool WiFiFingerprintIncludesBssid { get; set; }

        public DateTime? WiFiFingerprintLastUpdated { get; private set; }
    }
}
