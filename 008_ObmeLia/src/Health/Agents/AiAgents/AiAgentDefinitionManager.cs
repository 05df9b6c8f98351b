/*
 * Binds the generic definition manager to AI agent definitions, passing the downloader, config
 * service and built-in definitions to the base class unchanged.
 */
using System.Collections.Generic;
using ObmeLia.Configuration.Agents.AiAgents;

namespace ObmeLia.Health.Agents.AiAgents;

public class AiAgentDefinitionManager : AgentDefinitionManager<AiAgentDefinition>
{
    public AiAgentDefinitionManager(IAgentDefinitionDownloader definitionDownloader, IAgentConfigService<AiAgentDefinition> agentConfigService, IEnumerable<AiAgentDefinition> embeddedAgentDefinitions) : base(definitionDownloader, agentConfigService, embeddedAgentDefinitions)
    {
    }
}
