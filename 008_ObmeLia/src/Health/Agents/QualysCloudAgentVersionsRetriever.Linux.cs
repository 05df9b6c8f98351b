using System.Collections.Generic;
using System.Threading.Tasks;
using ObmeLia.Configuration;
using ObmeLia.Utilities.Services.Package;

namespace ObmeLia.Health.Agents
{
    /// <summary>
    /// The Linux half: the product version comes from the package, the definition versions from
    /// the manifest service.
    /// </summary>
    public partial class QualysCloudAgentVersionsRetriever : VersionsRetriever
    {
        private readonly IQualysManifestVersionsService _qualysManifestVersionsService;

        /// <summary>
        /// The package manager service goes to the base retriever; only the manifest service is
        /// kept here.
        /// </summary>
        public QualysCloudAgentVersionsRetriever(
            IQualysManifestVersionsService qualysManifestVersionsService,
            IPackageManagerService packageManagerService)
            : base(packageManagerService)
        {
            _qualysManifestVersionsService = qualysManifestVersionsService;
        }

        /// <summary>
        /// retrieverDefinition is not used; all definition versions come from the manifest
        /// database.
        /// </summary>
        public override Task<IEnumerable<SecurityAgentDefinitionVersion>> GetDefinitionVersions(SecurityAgentVersionsRetrieverDefinition retrieverDefinition)
        {
            return _qualysManifestVersionsService.GetDefinitionVersions();
        }
    }
}
