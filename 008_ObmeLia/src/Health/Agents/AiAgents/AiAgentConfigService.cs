/*
 * Turns a JSON resource of AI agent entries into definitions by supplying the AI-specific parsing,
 * platform check and conversion the base service needs. Entries are read through the
 * AiAgentResources wrapper. An entry counts as supported only if at least one strategy has a type
 * and supports Windows. Conversion then keeps just those strategies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObmeLia.Configuration.Agents.AiAgents;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Health.Agents.AiAgents;

public class AiAgentConfigService : AgentConfigService<AiAgentConfig, AiAgentDefinition>
{
    /// <summary>
    /// Shared by all calls, and key matching ignores letter case.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions _jsonOptions = new() { PropertyNameCaseInsensitive = true };

    public AiAgentConfigService(IResourcesService resourcesService) : base(resourcesService)
    {
    }

    protected override List<AiAgentConfig> ExtractConfigsFromBytes(byte[] jsonBytes)
    {
        // AI agent configs use a different structure with top-level "ai_agents" key.
        var resources = System.Text.Json.JsonSerializer.Deserialize<AiAgentResources<AiAgentConfig>>(jsonBytes, _jsonOptions);
        // A JSON null document or a missing list yields an empty list, not null.
        return resources?.AiAgents ?? [];
    }

    protected override bool IsSupportedByPlatform(AiAgentConfig config)
    {
        // Check if any strategy can be built on Windows.
        if (config.Strategies == null) return false;

        // Strategies whose Type is unset never make an agent supported, even if other fields are
        // filled.
        return config.Strategies.Any(s =>
            s.Type.HasValue && s.SupportsWindows());
    }

    protected override AiAgentDefinition ConvertToDefinition(AiAgentConfig config)
    {
        // Same filter as IsSupportedByPlatform, so unbuildable strategies are dropped. This throws
        // if Strategies is null, which that check rules out for entries it accepts.
        var strategies = config.Strategies
            .Where(s => s.Type.HasValue && s.SupportsWindows())
            .Select(s => new AiAgentStrategyDefinition(
                s.Type.Value,
                s.PackageName,
                s.AbsolutePath,
                s.PathRelativeToUserHome,
                s.CollapseProcessTree,
                s.VersionKey,
                s.VersionStrategy))
            .ToList();

        return new AiAgentDefinition(config.ApiLabel, config.PrettyName, strategies);
    }
}
