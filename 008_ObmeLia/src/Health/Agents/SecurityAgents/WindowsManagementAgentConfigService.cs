/*
 * Loads Windows management agent configs from JSON bytes. It reuses all conversion and platform
 * logic of WindowsSecurityAgentConfigService and changes only which list of the deserialized
 * resource is read: ManagementAgents instead of SecurityAgents.
 */
using System.Collections.Generic;
using ObmeLia.Configuration;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Health.Agents.SecurityAgents
{
    public class WindowsManagementAgentConfigService : WindowsSecurityAgentConfigService
    {
        private readonly ISerializeService _serializeService;

        public WindowsManagementAgentConfigService(IResourcesService resourcesService,
                                                   ISerializeService serializeService) : base(resourcesService, serializeService)
        {
            _serializeService = serializeService;
        }

        protected override List<WindowsSecurityAgentConfig> ExtractConfigsFromBytes(byte[] jsonBytes)
        {
            return _serializeService.ReadObjectFromBytes<ManagementAgentResources<WindowsSecurityAgentConfig>>(jsonBytes).ManagementAgents;
        }
    }
}
