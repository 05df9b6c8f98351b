/*
 * Advertises an encrypted payload under a service ID over Bluetooth.
 */
using System.Threading.Tasks;

namespace ObmeLia.Utilities.Services.Bluetooth
{
    public interface IBluetoothDataExchangeService
    {
        Task Advertise(string serviceId, string encryptedPayload);
    }
}
