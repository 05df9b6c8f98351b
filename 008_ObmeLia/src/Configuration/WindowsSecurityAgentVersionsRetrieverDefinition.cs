/*
 * Describes a Windows security agent versions retriever by its base type string plus a list of
 * registry locations.
 */
using System.Collections.Generic;

namespace ObmeLia.Configuration
{
    public class WindowsSecurityAgentVersionsRetrieverDefinition : SecurityAgentVersionsRetrieverDefinition
    {
        private readonly IEnumerable<SecurityAgentRegistryLocation>
            _registryLocations;

        public IEnumerable<SecurityAgentRegistryLocation> RegistryLocations => _registryLocations;

        public WindowsSecurityAgentVersionsRetrieverDefinition(
            string type,
            IEnumerable<SecurityAgentRegistryLocation> registryLocations = null
        ) : base(type)
        {
            // A null or omitted argument becomes an empty list, so RegistryLocations is never
            // null.
            _registryLocations = registryLocations ?? new List<SecurityAgentRegistryLocation>();
        }
    }
}
