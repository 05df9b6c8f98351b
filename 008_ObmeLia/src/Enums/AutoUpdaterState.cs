/*
 * Lists whether the auto updater service is running, stopped, or not found.
 */
namespace ObmeLia.Enums
{
    public enum AutoUpdaterState
    {
        ServiceRunning,
        ServiceNotFound,
        ServiceStopped
    }
}
