/*
 * Maps a BluetoothStatus to its API string; any value other than Allowed or Unsupported, including
 * undefined ones, yields "unknown".
 */
namespace ObmeLia.Enums
{
    public static class BluetoothStatusExtensions
    {
        public static string ToApiString(this BluetoothStatus me)
        {
            switch (me)
            {
                case BluetoothStatus.Allowed:
                    return "allowed";
                case BluetoothStatus.Unsupported:
                    return "unsupported";
                default:
                    return "unknown";
            }
        }
    }
}
