using System.Threading.Tasks;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Statically create an instance of this interface to only repeatedly call the static types on the same instance
    /// </summary>
    public interface IBluetoothDeviceSource
    {
        /// <summary>
        /// Synchronous check, unlike the two asynchronous members below.
        /// </summary>
        bool HasBluetoothDevices();

        Task<bool> IsPeripheralRoleSupported();

        /// <summary>
        /// Expects one device to be found and returns its full description; empty string if failed. Has an internal timeout.
        /// </summary>
        Task<string> GetFullBluetoothRadioAndDriverDescription();
    }
}
