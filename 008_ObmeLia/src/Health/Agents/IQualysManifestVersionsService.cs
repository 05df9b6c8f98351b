using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObmeLia.Health.Agents
{
    /// <summary>
    /// Supplies the published Qualys versions, read from a remote XML manifest, one entry per OS
    /// version.
    /// </summary>
    public interface IQualysManifestVersionsService
    {
        /// <summary>
        /// Queries and deserializes the qualys versions xml manifest.
        /// </summary>
        /// <returns>All OS versions with signature URLs.</returns>
        Task<IEnumerable<SecurityAgentDefinitionVersion>> GetDefinitionVersions();
    }
}
