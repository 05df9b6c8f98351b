/*
 * Reuses the Windows security agent config pipeline but reads JSON whose agent list sits under
 * ManagementAgents instead of SecurityAgents. Only the two extraction hooks are overridden; the
 * platform check and conversion to definitions come from the base class. The serializer is stored
 * again here because the base keeps its own copy private.
 */
using System.Collections.Generic;
using System.IO;
using ObmeLia.Configuration;

namespace ObmeLia.Utilities.Services
{
    public class WindowsManagementAgentConfigService : WindowsSecurityAgentConfigService
    {
        private readonly ISerializeService _serializeService;

        public WindowsManagementAgentConfigService(IResourcesService resourcesService, ISerializeService serializeService) : base(resourcesService, serializeService)
        {
            _serializeService = serializeService;
        }

        protected override List<WindowsSecurityAgentConfig> ExtractConfigsFromBytes(byte[] jsonBytes)
        {
            return _serializeService.ReadObjectFromBytes<ManagementAgentResources<WindowsSecurityAgentConfig>>(jsonBytes).ManagementAgents;
        }

        protected override List<WindowsSecurityAgentConfig> ExtractConfigsFromStream(Stream jsonStream)
        {
            return _serializeService.ReadObjectFromStream<ManagementAgentResources<WindowsSecurityAgentConfig>>(jsonStream).ManagementAgents;
        }
    }
}
