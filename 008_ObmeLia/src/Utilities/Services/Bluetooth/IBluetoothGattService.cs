/*
 * GATT service: adds UUID-keyed characteristic values, advertises with connectable and
 * discoverable flags, and stops advertising.
 */
using System.Threading.Tasks;

namespace ObmeLia.Utilities.Services.Bluetooth
{
    public interface IBluetoothGattService
    {
        Task AddCharacteristic(string uuid, string value);
        Task Advertise(bool isConnectable, bool isDiscoverable);
        void StopAdvertising();
    }
}
