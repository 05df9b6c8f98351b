/*
 * Reachability result; Available is 0, so a default value reads as available.
 */
namespace ObmeLia.Enums
{
    public enum ServerAvailability
    {
        Available,
        ServerUnavailable,
        NetworkUnavailable
    }
}
