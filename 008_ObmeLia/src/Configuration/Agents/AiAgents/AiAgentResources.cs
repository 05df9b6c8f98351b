/*
 * Wraps a JSON object whose ai_agents array deserializes into a list of the caller's chosen type
 * T.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ObmeLia.Configuration.Agents.AiAgents;

public class AiAgentResources<T>
{
    [JsonPropertyName("ai_agents")]
    public List<T> AiAgents { get; set; }
}
