/*
 * Binds the generic agent definition manager to Windows security agent definitions and adds no
 * behaviour of its own.
 */
using System.Collections.Generic;
using ObmeLia.Configuration;

namespace ObmeLia.Health.Agents.SecurityAgents
{
    public class WindowsSecurityAgentDefinitionManager : AgentDefinitionManager<WindowsSecurityAgentDefinition>
    {
        /// <summary>
        /// Passes all three dependencies straight to the base constructor.
        /// </summary>
        public WindowsSecurityAgentDefinitionManager(IAgentDefinitionDownloader definitionDownloader, IAgentConfigService<WindowsSecurityAgentDefinition> agentConfigService, IEnumerable<WindowsSecurityAgentDefinition> embeddedAgentDefinitions) : base(definitionDownloader, agentConfigService, embeddedAgentDefinitions)
        {
        }
    }
}
