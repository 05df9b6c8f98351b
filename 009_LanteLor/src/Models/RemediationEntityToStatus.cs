/*
 * Data contract for one entity: its name serves as the dictionary key and as part of each resource
 * name, next to its status entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LanteLor.Models
{
    [DataContract]
    public class RemediationEntityToStatus
    {
        [DataMember(Name = "remediation_entity_name")]
        public string RemediationEntityName;

        [DataMember(Name = "status_text_values")]
        public List<StatusTextEntity> StatusTextValues;
    }
}
