using System.Runtime.Serialization;

namespace ObmeLia.Health
{
    /// <summary>
    /// Device-wide settings sent with a health report under "system_configuration". No platform
    /// fills any yet, so it is sent empty.
    /// </summary>
    [DataContract]
    public class HealthCheckSystemConfiguration
    {
    }
}
