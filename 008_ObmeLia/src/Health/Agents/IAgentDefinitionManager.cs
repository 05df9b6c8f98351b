using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObmeLia.Health.Agents;

/// <summary>
/// Combines embedded and remote agent definitions for a single agent category.
///
/// Intended to be implemented by any agent type that needs to merge bundled
/// definitions with customer-provided definitions fetched from the Admin Panel.
/// </summary>
public interface IAgentDefinitionManager<TAgentDefinition>
{
    /// <summary>
    /// Remote loading is asynchronous and takes the same URI and hash pair as the downloader.
    /// </summary>
    Task<IEnumerable<TAgentDefinition>> GetRemoteDefinitions(Uri customAgentsUri, string customAgentsSha256);
    /// <summary>
    /// Embedded definitions load synchronously.
    /// </summary>
    IEnumerable<TAgentDefinition> GetEmbeddedDefinitions();
}
