using System.Collections.Generic;

namespace ObmeLia.Health.Agents;

/// <summary>
/// Loads structured agent definitions from JSON.
///
/// Intended to be implemented by any agent type whose definitions follow the standard
/// <c>{ "version": N, "{key}": [ ... ] }</c> JSON schema where <c>{key}</c> is a
/// type-specific property name (e.g. <c>"policy"</c>, <c>"aiAgents"</c>).
/// </summary>
public interface IAgentConfigService<TAgentDefinition>
{
    /// <summary>
    /// Accepts the same byte array shape that IAgentDefinitionDownloader.DownloadDefinitions
    /// returns.
    /// </summary>
    IEnumerable<TAgentDefinition> LoadFromBytes(byte[] jsonBytes);
}
