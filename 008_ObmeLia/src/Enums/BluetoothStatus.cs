/*
 * Bluetooth availability: Unknown, Allowed or Unsupported, where Unknown is the default value 0.
 */
namespace ObmeLia.Enums
{
    public enum BluetoothStatus
    {
        Unknown,
        Allowed,
        Unsupported
    }
}
