using ObmeLia.WiFi;
using System.Collections.Generic;

namespace ObmeLia.Health
{
    /// <summary>
    /// Caches host specific data in memory of the process for the sake of persistent Valnovan Desktop process.
    /// </summary>
    public interface IHealthDataCache
    {
        IEnumerable<string> WiFiFingerprint { get; set; }
        IEnumerable<IWiFiNetwork> WiFiNetworks { get; set; }
        bool WiFiFingerprintIncludesBssid { get; set; }
        /// <summary>
        /// Getter only, so callers can store fingerprints but cannot set the update time. Null when
        /// no time is known.
        /// </summary>
        System.DateTime? WiFiFingerprintLastUpdated { get; }
    }
}
