using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObmeLia.Configuration;
using ObmeLia.Utilities.Services.Package;

namespace ObmeLia.Health.Agents
{
    /// <summary>
    /// The default versions retriever. On Linux the product version is the installed package's
    /// version; no definition versions are known. The registry half serves Windows.
    /// </summary>
    public partial class VersionsRetriever : ILinuxVersionsRetriever
    {
        protected readonly IPackageManagerService _packageManagerService;

        public VersionsRetriever(IPackageManagerService packageManagerService)
        {
            _packageManagerService = packageManagerService;
        }

        public virtual string GetProductVersion(LinuxSecurityAgentDefinition definition)
        {
            return _packageManagerService.GetVersionFromPackage(definition.PackageName);
        }

        public virtual Task<IEnumerable<SecurityAgentDefinitionVersion>> GetDefinitionVersions(
            SecurityAgentVersionsRetrieverDefinition retrieverDefinition)
        {
            return Task.FromResult(Enumerable.Empty<SecurityAgentDefinitionVersion>());
        }
    }
}
