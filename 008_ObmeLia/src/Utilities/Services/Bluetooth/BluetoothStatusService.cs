/*
 * Reports whether Bluetooth can act in the peripheral role: Allowed when devices exist and
 * peripheral role is supported, Unsupported otherwise, and Unknown if any step throws. When
 * verbose Bluetooth logging is configured, the full radio and driver description is logged first.
 * A failure while logging also yields Unknown, since it shares the status check's try block.
 */
using System;
using System.Threading.Tasks;
using ObmeLia.Enums;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services.Bluetooth
{
    public class BluetoothStatusService : IBluetoothStatusService
    {
        private static readonly ILog logger = LogManager.GetLogger<BluetoothStatusService>();
        
        private readonly IBluetoothDeviceSource deviceSource;
        private readonly IConfigurationService configurationService;

        public BluetoothStatusService(IBluetoothDeviceSource deviceSource,
            IConfigurationService configurationService)
        {
            this.deviceSource = deviceSource;
            this.configurationService = configurationService;
        }

        public async Task<BluetoothStatus> GetStatus()
        {
            var result = BluetoothStatus.Unknown;

            try
            {
                var verboseLoggingEnabled = configurationService.GetVerboseBluetoothLoggingEnabled();

                if (verboseLoggingEnabled == true)
                {
                    await LogFullRadioAndDriverDescription();
                }

                result = await GetStatusInternal();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers get Unknown instead of an exception.
                logger.Error("Failed to determine bluetooth status", ex);
                result = BluetoothStatus.Unknown;
            }

            return result;
        }

        private async Task LogFullRadioAndDriverDescription()
        {
            var description = await deviceSource.GetFullBluetoothRadioAndDriverDescription();
            logger.Info("Full bluetooth radio+driver description: " + description);
        }

        private async Task<BluetoothStatus> GetStatusInternal()
        {
            // Peripheral support is only queried when at least one Bluetooth device exists; with
            // none, the result is Unsupported without that call.
            if (deviceSource.HasBluetoothDevices() == true)
            {
                var isSupported = await deviceSource.IsPeripheralRoleSupported();

                if (isSupported == true)
                {
                    return BluetoothStatus.Allowed;
                }
            }

            return BluetoothStatus.Unsupported;
        }
    }
}
