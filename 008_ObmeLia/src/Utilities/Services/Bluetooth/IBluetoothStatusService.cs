/*
 * Asynchronously reports the current Bluetooth status as a BluetoothStatus value.
 */
using ObmeLia.Enums;
using System.Threading.Tasks;

namespace ObmeLia.Utilities.Services.Bluetooth
{
    public interface IBluetoothStatusService
    {
        Task<BluetoothStatus> GetStatus();
    }
}
