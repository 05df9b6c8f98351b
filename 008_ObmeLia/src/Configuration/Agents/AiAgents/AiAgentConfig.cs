/*
 * Shape of one AI agent entry as read from JSON, mapping snake_case keys to a required API label,
 * a required display name and an optional list of strategies.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace ObmeLia.Configuration.Agents.AiAgents;

[SuppressMessage("ReSharper", "PropertyCanBeMadeInitOnly.Global")]
public class AiAgentConfig
{
    [Required]
    [JsonPropertyName("api_label")]
    public string ApiLabel { get; set; }

    [Required]
    [JsonPropertyName("pretty_name")]
    public string PrettyName { get; set; }

    /// <summary>
    /// Not required, so it is null when the key is absent, and the config service then rejects the
    /// agent.
    /// </summary>
    [JsonPropertyName("strategies")]
    public List<AiAgentStrategyConfig> Strategies { get; set; }
}
