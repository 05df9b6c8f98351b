/*
 * Runtime form of an AI agent built from config, with fallbacks applied once in the constructor.
 */
using System.Collections.Generic;

namespace ObmeLia.Configuration.Agents.AiAgents;

public class AiAgentDefinition
{
    private readonly string _apiLabel;
    private readonly string _prettyName;
    private readonly List<AiAgentStrategyDefinition> _strategies;

    public AiAgentDefinition(string apiLabel, string prettyName, List<AiAgentStrategyDefinition> strategies = null)
    {
        _apiLabel = apiLabel;
        // A missing display name falls back to the API label, so an agent built with only a label
        // still has something to show.
        _prettyName = prettyName ?? apiLabel;
        // A missing list becomes an empty one, so callers can enumerate Strategies without a null
        // check.
        _strategies = strategies ?? [];
    }

    public string ApiLabel => _apiLabel;

    public string PrettyName => _prettyName;

    public List<AiAgentStrategyDefinition> Strategies => _strategies;
}
