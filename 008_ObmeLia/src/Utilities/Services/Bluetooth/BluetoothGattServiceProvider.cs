/*
 * Asks the platform for a GATT service provider for the given GUID string, wraps it in a
 * BluetoothGattService, and throws if the result's error is anything other than Success.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace ObmeLia.Utilities.Services.Bluetooth
{
    public class BluetoothGattServiceProvider : IBluetoothGattServiceProvider
    {
        public async Task<IBluetoothGattService> Create(string guid)
        {
            // new Guid throws a FormatException when the string is not a valid GUID, before any
            // Bluetooth call is made.
            var result = await GattServiceProvider.CreateAsync(new Guid(guid));

            if (result.Error != BluetoothError.Success)
            {
                throw new Exception(string.Format("BluetoothError: {0}", result.Error));
            }

            return new BluetoothGattService(result.ServiceProvider);
        }
    }
}
