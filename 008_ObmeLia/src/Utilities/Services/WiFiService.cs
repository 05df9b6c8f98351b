/*
 * Scans nearby Wi-Fi networks by running nmcli and parsing its table with a regex, and turns a set
 * of networks into a salted fingerprint. The scan yields a BSSID, an SSID and the number after the
 * rate column for each matched line, and drops repeats of the same SSID and BSSID pair. The
 * fingerprint keeps the strongest networks and fills each slot with the minimum of a hash-derived
 * value taken over them, so the result does not depend on the order of the input.
 */
using ObmeLia.Configuration;
using ObmeLia.WiFi;
using System.Text;
using System.Text.RegularExpressions;

namespace ObmeLia.Utilities.Services
{
    public class WiFiService : IWiFiService
    {
        private readonly IHashingService HashingService;
        private readonly IProcessService ProcessService;

        public WiFiService(IHashingService hashingService, IProcessService processService = null)
        {
            this.HashingService = hashingService;
            this.ProcessService = processService;
        }

        public async Task<IEnumerable<IWiFiNetwork>> ScanForAvailableNetworks()
        {
            List<WiFiNetwork> networks = [];
            // With no process service the output is empty, and the scan returns an empty list.
            string commandOutput = this.ProcessService != null ? this.ProcessService.RunCommandGetOutput("nmcli", "dev wifi list --rescan yes", false) : "";
            string regex = "[\\s*]*([\\d:ABCDEF]*)\\s*(.*?)\\s*Infra\\s*\\d*\\s*\\d* \\w*\\/s\\s*(\\d*).*";
            foreach (Match match in Regex.Matches(commandOutput, regex))
            {
                WiFiNetwork network = new(match.Groups[1].Value, match.Groups[2].Value.Trim(), Convert.ToDouble(match.Groups[3].Value));
                if (networks.Find(n => n.Ssid == network.Ssid && n.Bssid == network.Bssid) == null)
                {
                    networks.Add(network);
                }
            }
            return await Task.FromResult(networks);
        }

        public IEnumerable<IWiFiNetwork> SortNetworksBySignalStrength(IEnumerable<IWiFiNetwork> networks)
        {
            return networks.OrderByDescending(network => network.NetworkRssiInDecibelMilliwatts);
        }

        public IEnumerable<string> GenerateFingerprint(IEnumerable<IWiFiNetwork> networks, string salt)
        {
            if (string.IsNullOrEmpty(salt))
            {
                throw new ArgumentException("Missing salt");
            }
            // Returning early avoids calling Min on an empty sequence, which would throw.
            if (!networks.Any())
            {
                return Enumerable.Empty<string>();
            }
            IEnumerable<IWiFiNetwork> topNetworks = SortNetworksBySignalStrength(networks).Take(Constants.WiFi.MaxNetworksForFingerprint);
            List<string> fingerprint = [];
            for (int i = 0; i < Constants.WiFi.FingerprintSize; i++)
            {
                // For slot i, each network hashes "i:salt:ssid:bssid", the first four hash bytes
                // become a uint and the smallest one is kept, written as eight hex digits; a
                // network changes a slot only if it holds that slot's minimum.
                uint hashedHexValue = topNetworks
                    .Select(network => BitConverter
                        .ToUInt32(this.HashingService.ComputeSha256Hash(Encoding.UTF8.GetBytes($"{i}:{salt}:{network.Ssid}:{network.Bssid}")), 0)).Min();
                fingerprint.Add(hashedHexValue.ToString("x8"));
            }
            return fingerprint;
        }
    }
}
