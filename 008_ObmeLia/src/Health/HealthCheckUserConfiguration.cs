using System.Runtime.Serialization;

namespace ObmeLia.Health
{
    /// <summary>
    /// Per-user settings sent with a health report under "user_configuration". No platform fills
    /// any yet, so it is sent empty.
    /// </summary>
    [DataContract]
    public class HealthCheckUserConfiguration
    {
    }
}
