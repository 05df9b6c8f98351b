/*
 * Generic contract for reading an installed security agent's product version from its definition
 * and for fetching published versions asynchronously, driven by a retriever definition subclass.
 */
using ObmeLia.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObmeLia.Health.Agents
{
    public interface IVersionsRetriever<TAgentDefinition, TVersionRetrieverDefinition>
        where TAgentDefinition : class
        where TVersionRetrieverDefinition : SecurityAgentVersionsRetrieverDefinition
    {
        string GetProductVersion(TAgentDefinition definition);

        Task<IEnumerable<SecurityAgentDefinitionVersion>> GetDefinitionVersions(TVersionRetrieverDefinition retrieverDefinition);
    }
}
