using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Enums;
using ObmeLia.Health;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Service which runs a query against WMI to determine the Bitlocker
    /// encryption status of the device
    /// </summary>
    public class WmiEncryptionStateService : IEncryptionStateService
    {
        private const string ConversionStatusField = "ConversionStatus";
        private const string InitializedForProtectionField = "IsVolumeInitializedForProtection";

        public WmiEncryptionStateService(IWmiService wmiService,
            long wmiQueryTimeoutInMillis = 30000)
        {
            _wmiService = wmiService;
            _wmiQueryTimeoutInMillis = wmiQueryTimeoutInMillis;
        }

        /// <summary>
        /// Asynchronously calls out to WMI to check the encryption state of the C drive (OS drive). The query
        /// is cancelled once the configured timeout elapses, so callers are not left waiting.
        /// Returns null if there was any failure attempting to get drive status.
        /// </summary>
        public async Task<EncryptionStatus> GetEncryptionStatus()
        {
            EncryptionStatus result;
            // The timeout starts when the source is created, so it covers the whole query, not
            // just its first response; 30000 gives 30 seconds.
            using (var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMilliseconds(_wmiQueryTimeoutInMillis)))
            {
                try
                {
                    result = ParseEncryptionResult(await _wmiService.RetrieveValuesFromWmiAsync(
                        "\\\\.\\Root\\CIMV2\\Security\\MicrosoftVolumeEncryption",
                        "Select ConversionStatus, IsVolumeInitializedForProtection From " +
                            "Win32_EncryptableVolume Where DriveLetter = 'C:'",
                        new List<string> { ConversionStatusField, InitializedForProtectionField },
                        cancellationTokenSource.Token));
                }
                catch (TaskCanceledException)
                {
                    _logger.Warn("WMI BitLocker query timed out");
                    result = null;
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to retrieve encryption state using WMI", ex);
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the string dictionary results from WMI and parses it into an EncryptionStatus object.
        /// Returns null if any issue was encountered.
        /// </summary>
        private EncryptionStatus ParseEncryptionResult(List<Dictionary<string, string>> results)
        {
            EncryptionStatus result;
            // Only the first row is read; an empty result list gives null, which the caller treats
            // as a failed query.
            var row = results.FirstOrDefault();
            string conversionStatusString;
            if (row != null && row.TryGetValue(ConversionStatusField, out conversionStatusString) &&
                Enum.TryParse(conversionStatusString, out WmiEncryptionStatus conversionStatus))
            {
                // Both fields must be present and parse; a missing or non-boolean initialization
                // flag discards an otherwise valid conversion status.
                if (row.TryGetValue(InitializedForProtectionField, out var isInitializedString) &&
                    bool.TryParse(isInitializedString, out var isInitialized))
                {
                    _logger.Info($"Drive ConversionStatus: {conversionStatus}");

                    // A drive still encrypting counts as protected; decryption in progress and
                    // fully decrypted do not.
                    var isProtected = conversionStatus == WmiEncryptionStatus.FullyEncrypted ||
                                      conversionStatus == WmiEncryptionStatus.EncryptionInProgress;

                    result = new EncryptionStatus(isProtected, isInitialized);
                }
                else
                {
                    result = null;
                }
            }
            else
            {
                result = null;
            }

            return result;
        }

        private static readonly ILog _logger = LogManager.GetLogger<WmiEncryptionStateService>();
        private readonly IWmiService _wmiService;
        private readonly long _wmiQueryTimeoutInMillis;
    }
}
