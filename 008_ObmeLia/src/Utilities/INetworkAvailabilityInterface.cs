/*
 * Wraps a single check of whether a network is available.
 */
namespace ObmeLia.Utilities
{
    public interface INetworkAvailabilityInterface
    {
        bool GetIsNetworkAvailable();
    }
}
