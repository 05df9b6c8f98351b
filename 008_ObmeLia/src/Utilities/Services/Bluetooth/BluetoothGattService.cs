/*
 * Advertises one GATT service and serves fixed string values to clients that read its
 * characteristics. Advertise starts advertising, logs status changes through
 * OnAdvertisementChanged, and stops after sixty seconds or on error. AddCharacteristic registers
 * read-only characteristics whose read requests are answered by ProcessReadCharacteristicRequest.
 * The Stopped flag is shared, so the timed stop and the stop in the finally block act only once.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Storage.Streams;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services.Bluetooth
{
    public class BluetoothGattService : IBluetoothGattService
    {
        private static readonly ILog logger;
        private readonly GattServiceProvider ServiceProvider;
        /// <summary>
        /// Set only once StopAdvertising has run; after that, further calls return at once.
        /// </summary>
        private bool Stopped = false;
        /// <summary>
        /// Read from the provider on each use, so log lines show the service's current UUID.
        /// </summary>
        private string ServiceId => ServiceProvider.Service.Uuid.ToString();

        public BluetoothGattService(GattServiceProvider gattServiceProvider)
        {
            ServiceProvider = gattServiceProvider;
        }

        static BluetoothGattService()
        {
            logger = LogManager.GetLogger<BluetoothGattService>();
        }

        // Note: See https://learn.microsoft.com/en-us/windows/uwp/devices-sensors/gatt-server
        public async Task Advertise(bool isConnectable, bool isDiscoverable)
        {
            try
            {
                var parameters = new GattServiceProviderAdvertisingParameters
                {
                    IsConnectable = isConnectable,
                    IsDiscoverable = isDiscoverable,
                };

                // The handler is added on every call, so calling Advertise twice logs each status
                // change twice.
                ServiceProvider.AdvertisementStatusChanged += OnAdvertisementChanged;

                ServiceProvider.StartAdvertising(parameters);
                // Exceptions from starting or from the wait are logged, not rethrown, so callers
                // always see the task complete normally.
                await StopAdvertisingAfterSixtySeconds();
            }
            catch (Exception e)
            {
                logger.Error($"Error: {e.Message}");
            }
            finally
            {
                // Runs after the timed stop as well; the Stopped flag turns this second call into
                // a no-op.
                StopAdvertising();
            }
        }

        private async Task StopAdvertisingAfterSixtySeconds()
        {
            await Task.Delay(60000);
            StopAdvertising();
        }

        /// <summary>
        /// Guid.Parse throws FormatException for a malformed uuid before any Bluetooth call is
        /// made.
        /// </summary>
        public async Task AddCharacteristic(string uuid, string value)
        {
            var characteristicResult =
                await ServiceProvider.Service.CreateCharacteristicAsync(Guid.Parse(uuid),
                    new GattLocalCharacteristicParameters()
                    {
                        CharacteristicProperties = GattCharacteristicProperties.Read,
                        ReadProtectionLevel = GattProtectionLevel.Plain
                    });

            if (characteristicResult.Error != BluetoothError.Success)
            {
                throw new Exception($"BluetoothError: {characteristicResult.Error}");
            }
            else
            {
                var characteristic = characteristicResult.Characteristic;
                characteristic.ReadRequested += (GattLocalCharacteristic sender, GattReadRequestedEventArgs args) =>
                {
                    // The value is captured once here, so every read returns the string given at
                    // creation.
                    ProcessReadCharacteristicRequest(args, value);
                };
            }
        }

        /// <summary>
        /// Async void because it runs from an event handler; exceptions other than a null request
        /// are not caught here.
        /// </summary>
        private async void ProcessReadCharacteristicRequest(GattReadRequestedEventArgs args, string value)
        {
            // The deferral keeps the read request open across the awaits until it is disposed in
            // finally.
            var deferral = args.GetDeferral();

            try
            {
                GattReadRequest request = await args.GetRequestAsync();

                if (request == null)
                {
                    logger.Error("Unable to retrieve characteristic read request from client");
                    return;
                }

                var writer = new DataWriter();

                // DataWriter encodes as UTF-8 by default, so "abc" is sent as 3 bytes.
                writer.WriteString(value);

                IBuffer valueBuffer = writer.DetachBuffer();
                request.RespondWithValue(valueBuffer);

                logger.Info("Characteristic written to client");
            }
            finally
            {
                deferral?.Dispose();
            }
        }

        public void StopAdvertising()
        {
            if (Stopped)
            {
                return;
            }
            try
            {
                ServiceProvider.StopAdvertising();
            }
            catch (Exception e)
            {
                // A failed stop is still logged as stopped below, and Stopped is set, so it is
                // never retried.
                logger.Info("Exception stopping service id: " + ServiceId + " " + e.Message);
            }

            logger.Info($"Stopped advertising bluetooth service with id: {ServiceId}");
            Stopped = true;
        }

        private void OnAdvertisementChanged(GattServiceProvider sender, GattServiceProviderAdvertisementStatusChangedEventArgs args)
        {
            string message = $"Advertisement status changed: {sender.AdvertisementStatus} for id: {ServiceId}";

            if (args.Error != BluetoothError.Success)
            {
                // For example, a failure yields "Advertisement status changed: Aborted for id:
                // <uuid> with error RadioNotAvailable".
                message += string.Format(" with error {0}", args.Error);
            }

            logger.Info(message);
        }
    }
}
