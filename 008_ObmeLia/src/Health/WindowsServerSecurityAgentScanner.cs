/*
 * Finds active security agents on Windows Server. It keeps only the definitions marked as
 * server-supported and passes them to the base scanner's registry-based lookup. The constructor
 * only forwards its dependencies to the base class.
 */
using ObmeLia.Health.Agents;
using ObmeLia.Utilities.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObmeLia.Configuration;
using ObmeLia.Extensions;

namespace ObmeLia.Health
{
    public class WindowsServerSecurityAgentScanner : WindowsSecurityAgentScanner
    {
        public WindowsServerSecurityAgentScanner(
            IServiceController serviceController,
            IRegistryService registryService,
            IProcessService processService,
            ISystemService systemService,
            IDictionary<string, IWindowsVersionsRetriever> versionsRetrievers = null
        ) : base(serviceController, registryService, processService, systemService, versionsRetrievers)
        {
        }

        public override Task<IEnumerable<Agent>> GetActiveSecurityAgents(
            IEnumerable<WindowsSecurityAgentDefinition> securityAgentDefinition)
        {
            // The Where filter is deferred. An empty input, or one with no server-supported
            // definitions, reaches the lookup as an empty sequence.
            var serverAgents = securityAgentDefinition
                .Where(d => d.ServerSupported);

            // Only the registry-based detection path is called here.
            return GetActiveSecurityAgentsByRegistry(serverAgents);
        }
    }
}
