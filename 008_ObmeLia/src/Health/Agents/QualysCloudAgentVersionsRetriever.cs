/*
 * Returns cloud agent definition versions from the injected manifest versions service; the
 * registry service only goes to the base class.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObmeLia.Configuration;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Health.Agents
{
    public partial class QualysCloudAgentVersionsRetriever : VersionsRetriever
    {
        public QualysCloudAgentVersionsRetriever(
            IRegistryService registryService,
            IQualysManifestVersionsService qualysManifestVersionsService)
            : base(registryService)
        {
            _qualysManifestVersionsService = qualysManifestVersionsService;
        }

        /// <summary>
        /// The retriever definition, including its registry locations, is ignored; the versions
        /// come solely from the manifest service.
        /// </summary>
        public override Task<IEnumerable<SecurityAgentDefinitionVersion>> GetDefinitionVersions(WindowsSecurityAgentVersionsRetrieverDefinition retrieverDefinition)
        {
            return _qualysManifestVersionsService.GetDefinitionVersions();
        }
    }
}
