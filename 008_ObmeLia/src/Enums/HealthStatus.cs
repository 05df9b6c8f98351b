/*
 * Two-level health result; Ok is 0, so it is the default value.
 */
namespace ObmeLia.Enums
{
    public enum HealthStatus
    {
        Ok,
        Critical
    }
}
