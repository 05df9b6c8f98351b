/*
 * Scans for nearby Wi-Fi networks asynchronously, orders networks by signal strength, and derives
 * salted fingerprint strings from a network list.
 */
using ObmeLia.WiFi;

namespace ObmeLia.Utilities.Services
{
    public interface IWiFiService
    {
        Task<IEnumerable<IWiFiNetwork>> ScanForAvailableNetworks();
        IEnumerable<IWiFiNetwork> SortNetworksBySignalStrength(IEnumerable<IWiFiNetwork> networks);
        IEnumerable<string> GenerateFingerprint(IEnumerable<IWiFiNetwork> networks, string salt);
    }
}
