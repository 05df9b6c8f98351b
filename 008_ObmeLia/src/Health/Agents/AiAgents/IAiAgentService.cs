using System.Collections.Generic;
using ObmeLia.Configuration.Agents.AiAgents;

namespace ObmeLia.Health.Agents.AiAgents;

/// <summary>
/// Orchestrates AI agent detection across all configured definitions.
/// </summary>
public interface IAiAgentService
{
    /// <summary>
    /// Detection is per user, identified by a SID string.
    /// </summary>
    IEnumerable<AiAgent> GetAgentsForUser(IEnumerable<AiAgentDefinition> definitions, string userSid);
}
