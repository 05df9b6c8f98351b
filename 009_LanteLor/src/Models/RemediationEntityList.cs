/*
 * Data contract root holding the "remediation_entities" array that HealthStatusResources converts
 * to status text.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LanteLor.Models
{
    [DataContract]
    public class RemediationEntityList
    {
        [DataMember(Name = "remediation_entities")]
        public List<RemediationEntityToStatus> RemediationEntities;
    }
}
