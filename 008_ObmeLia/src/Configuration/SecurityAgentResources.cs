/*
 * Wraps the security_agents list of a serialized payload, generic so any SecurityAgentConfig
 * subtype can be read into it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ObmeLia.Configuration
{
    [DataContract]
    public class SecurityAgentResources<TSecurityAgentConfig> where TSecurityAgentConfig : SecurityAgentConfig
    {
        [DataMember(Name = "security_agents")]
        public List<TSecurityAgentConfig> SecurityAgents { get; set; }
    }
}
