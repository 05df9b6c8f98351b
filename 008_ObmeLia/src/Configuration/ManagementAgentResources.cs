/*
 * Data-contract wrapper that maps a management_agents array onto a list of agent configs. The
 * list's type is limited to SecurityAgentConfig or its subtypes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ObmeLia.Configuration {
    [DataContract()]
    public class ManagementAgentResources<TManagementAgentConfig> where TManagementAgentConfig : SecurityAgentConfig
    {
        private List<TManagementAgentConfig> _managementAgents;

        [DataMember(Name = "management_agents")]
        public List<TManagementAgentConfig> ManagementAgents
        {
            get { return _managementAgents; }
            set { _managementAgents = value; }
        }
    }
}
