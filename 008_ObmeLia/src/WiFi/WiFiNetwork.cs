/*
 * Immutable description of one Wi-Fi network, its SSID, BSSID and signal strength in dBm; the
 * constructor takes bssid before ssid.
 */
namespace ObmeLia.WiFi;

public class WiFiNetwork : IWiFiNetwork
{
    public string Ssid { get; }
    public string Bssid { get; }
    public double NetworkRssiInDecibelMilliwatts { get; }

    public WiFiNetwork(string bssid, string ssid, double networkRssiInDecibelMilliwatts)
    {
        Bssid = bssid;
        Ssid = ssid;
        NetworkRssiInDecibelMilliwatts = networkRssiInDecibelMilliwatts;
    }
}
