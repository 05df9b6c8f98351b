/*
 * Turns Windows security agent entries from JSON into Windows agent definitions for the generic
 * SecurityAgentConfigService base. The extraction hooks deserialize bytes or a stream and return
 * the SecurityAgents list, and subclasses can replace them while keeping the conversion.
 * IsSupportedByPlatform reports whether an entry has a Windows section. ConvertToDefinition
 * dereferences that section without a check and maps its services, registry indicators and version
 * retriever into one definition.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObmeLia.Configuration;
using static ObmeLia.Configuration.WindowsSecurityAgentConfig;

namespace ObmeLia.Utilities.Services
{
    public class WindowsSecurityAgentConfigService : SecurityAgentConfigService<WindowsSecurityAgentConfig, WindowsSecurityAgentDefinition>
    {
        private readonly ISerializeService _serializeService;

        public WindowsSecurityAgentConfigService(IResourcesService resourcesService, ISerializeService serializeService) : base(resourcesService)
        {
            _serializeService = serializeService;
        }

        protected override List<WindowsSecurityAgentConfig> ExtractConfigsFromBytes(byte[] jsonBytes)
        {
            return _serializeService.ReadObjectFromBytes<SecurityAgentResources<WindowsSecurityAgentConfig>>(jsonBytes).SecurityAgents;
        }

        protected override List<WindowsSecurityAgentConfig> ExtractConfigsFromStream(Stream jsonStream)
        {
            return _serializeService.ReadObjectFromStream<SecurityAgentResources<WindowsSecurityAgentConfig>>(jsonStream).SecurityAgents;
        }

        /// <summary>
        /// Returns null for a missing config, and a null RegistryLocations list also passes on as
        /// null; the Select is deferred, so locations are built only when the definition enumerates
        /// them.
        /// </summary>
        protected WindowsSecurityAgentVersionsRetrieverDefinition ConvertVersionsRetrieverDefinition(WindowsVersionsRetrieverConfig config)
        {
            if (config == null) return null;

            IEnumerable<SecurityAgentRegistryLocation> registryLocations;
            var cfgRegistryLocations = config.RegistryLocations;
            registryLocations = cfgRegistryLocations?.Select(x => new SecurityAgentRegistryLocation(x.Key, x.Subkey, x.VersionName));

            return new WindowsSecurityAgentVersionsRetrieverDefinition(config.Type, registryLocations);
        }

        /// <summary>
        /// Only the presence of the Windows block matters here; the desktop and server support
        /// flags are passed on, not checked.
        /// </summary>
        protected override bool IsSupportedByPlatform(WindowsSecurityAgentConfig config)
        {
            return config.Windows != null;
        }

        protected override WindowsSecurityAgentDefinition ConvertToDefinition(WindowsSecurityAgentConfig config)
        {
            // The null-conditional chains leave registryStatusIndicators and services null rather
            // than empty when the config omits those lists, and ToList builds them eagerly, unlike
            // the registry locations above.
            List<SecurityAgentRegistryStatusIndicatorDefinition> registryStatusIndicators = config.Windows.RegistryStatusIndicators?
                .Select(i =>
                    new SecurityAgentRegistryStatusIndicatorDefinition(i.Key, i.Subkey, i.ExpectedValue))
                .ToList();
            List<SecurityAgentServiceDefinition> services = config.Windows.Services?
                .Select(s => new SecurityAgentServiceDefinition(s.Name))
                .ToList();

            return new WindowsSecurityAgentDefinition(
                config.ApiLabel,
                config.Windows.SecurityCenterLabel,
                config.Windows.AppVersionLabel,
                config.Windows.IsExactProductNameMatch,
                config.PrettyName,
                config.Windows.DesktopSupported,
                config.Windows.ServerSupported,
                services,
                registryStatusIndicators,
                ConvertVersionsRetrieverDefinition(config.Windows.VersionsRetriever)
            );
        }
    }
}
