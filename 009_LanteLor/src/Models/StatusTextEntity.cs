/*
 * Data contract for one status entry, whose name must parse as a HealthStatus.
 */
using System.Runtime.Serialization;

namespace LanteLor.Models
{
    [DataContract]
    public class StatusTextEntity
    {
        [DataMember(Name = "health_status_name")]
        public string HealthStatusName;
    }
}
