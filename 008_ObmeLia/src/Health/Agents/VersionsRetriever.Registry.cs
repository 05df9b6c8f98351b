using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObmeLia.Configuration;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Health.Agents
{
    /// <summary>
    /// The Windows half of the default versions retriever: the product version is the installed
    /// program's version from the registry; no definition versions are known.
    /// </summary>
    public partial class VersionsRetriever : IWindowsVersionsRetriever
    {
        protected readonly IRegistryService _registryService;

        public VersionsRetriever(IRegistryService registryService)
        {
            _registryService = registryService;
        }

        public virtual string GetProductVersion(WindowsSecurityAgentDefinition definition)
        {
            return RegistryUtilities.RetrieveAppVersion(definition.AppVersionLabel, _registryService,
                definition.IsExactNameMatch);
        }

        public virtual Task<IEnumerable<SecurityAgentDefinitionVersion>> GetDefinitionVersions(
            WindowsSecurityAgentVersionsRetrieverDefinition retrieverDefinition)
        {
            return Task.FromResult(Enumerable.Empty<SecurityAgentDefinitionVersion>());
        }
    }
}
