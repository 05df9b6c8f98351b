/*
 * Asynchronously creates a GATT service for the given GUID string.
 */
using System.Threading.Tasks;

namespace ObmeLia.Utilities.Services.Bluetooth
{
    public interface IBluetoothGattServiceProvider
    {
        Task<IBluetoothGattService> Create(string guid);
    }
}
