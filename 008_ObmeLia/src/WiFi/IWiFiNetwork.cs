/*
 * One Wi-Fi network as seen: its SSID, BSSID and signal strength in dBm.
 */
namespace ObmeLia.WiFi
{
    public interface IWiFiNetwork
    {
        string Ssid { get; }
        string Bssid { get; }
        double NetworkRssiInDecibelMilliwatts { get; }
    }
}
