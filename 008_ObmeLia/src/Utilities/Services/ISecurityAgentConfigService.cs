using ObmeLia.Health.Agents;

namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Defines the contract for loading SecurityAgentDefinitions
    /// </summary>
    public interface ISecurityAgentConfigService<TSecurityAgentDefinition> : IAgentConfigService<TSecurityAgentDefinition>
    {
        /// <summary>
        /// Loads SecurityAgentDefinitions from a json file that adheres to DUOs Security Agent json schema file
        /// </summary>
        IEnumerable<TSecurityAgentDefinition> LoadFromStream(Stream jsonStream);
    }
}
