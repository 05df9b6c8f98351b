/*
 * Holds one AI agent strategy entry read from JSON, with each nullable enum read through the
 * lenient string converter.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ObmeLia.Configuration.Agents.AiAgents;

public class AiAgentStrategyConfig
{
    /// <summary>
    /// Null when the JSON value is missing, is not a string, or matches no enum member.
    /// </summary>
    [JsonConverter(typeof(EnumStringConverter<AiAgentStrategyType>))]
    [JsonPropertyName("type")]
    public AiAgentStrategyType? Type { get; set; }

    [JsonPropertyName("os")]
    public List<string> Os { get; set; }

    [JsonPropertyName("absolute_path")]
    public string AbsolutePath { get; set; }

    [JsonPropertyName("path_relative_to_user_home")]
    public string PathRelativeToUserHome { get; set; }

    [JsonPropertyName("package_name")]
    public string PackageName { get; set; }

    [JsonPropertyName("collapse_process_tree")]
    public bool? CollapseProcessTree { get; set; }

    /// <summary>
    /// Matches only the exact lowercase "windows" entry, because List.Contains is case-sensitive; a
    /// null Os list gives false.
    /// </summary>
    public bool SupportsWindows()
    {
        return Os != null && Os.Contains("windows");
    }

    [JsonConverter(typeof(EnumStringConverter<AiAgentVersionKey>))]
    [JsonPropertyName("version_key")]
    public AiAgentVersionKey? VersionKey { get; set; }

    [JsonPropertyName("version_strategy")]
    [JsonConverter(typeof(EnumStringConverter<AiAgentVersionStrategy>))]
    public AiAgentVersionStrategy? VersionStrategy { get; set; }
}
