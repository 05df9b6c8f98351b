using ObmeLia.Configuration;
using ObmeLia.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObmeLia.Health.Agents.SecurityAgents
{
    public class WindowsSecurityAgentConfigService : AgentConfigService<WindowsSecurityAgentConfig, WindowsSecurityAgentDefinition>
    {
        private readonly ISerializeService _serializeService;

        public WindowsSecurityAgentConfigService(IResourcesService resourcesService,
                                                 ISerializeService serializeService) : base(resourcesService)
        {
            _serializeService = serializeService;
        }

        /// <summary>
        /// Returns the SecurityAgents list of the deserialized resource.
        /// WindowsManagementAgentConfigService overrides this to read a different list from its
        /// JSON.
        /// </summary>
        protected override List<WindowsSecurityAgentConfig> ExtractConfigsFromBytes(byte[] jsonBytes)
        {
            return _serializeService.ReadObjectFromBytes<SecurityAgentResources<WindowsSecurityAgentConfig>>(jsonBytes).SecurityAgents;
        }

        /// <summary>
        /// Returns null when there is no retriever config. Otherwise it keeps the config's Type and
        /// maps each registry entry's Key, Subkey and VersionName into a location. If
        /// RegistryLocations is null, null locations are passed on.
        /// </summary>
        protected WindowsSecurityAgentVersionsRetrieverDefinition
            ConvertVersionsRetrieverDefinition(WindowsSecurityAgentConfig.WindowsVersionsRetrieverConfig config)
        {
            if (config == null)
                return null;

            // The Select is not materialized here, so each location object is created only when
            // the sequence is enumerated.
            var locations = config?.RegistryLocations?.Select(x =>
                new SecurityAgentRegistryLocation(x.Key, x.Subkey, x.VersionName));

            return new WindowsSecurityAgentVersionsRetrieverDefinition(
                config.Type, locations);
        }

        protected override bool IsSupportedByPlatform(WindowsSecurityAgentConfig config)
        {
            // A config counts as supported on Windows only when it has a Windows section.
            // ConvertToDefinition depends on this check because it dereferences config.Windows
            // without a null guard.
            return config.Windows != null;
        }

        protected override WindowsSecurityAgentDefinition ConvertToDefinition(
            WindowsSecurityAgentConfig config)
        {
            // Missing status indicators or services stay null rather than becoming empty lists.
            var statusIndicators =
                config.Windows.RegistryStatusIndicators?.Select(i =>
                    new SecurityAgentRegistryStatusIndicatorDefinition(
                        i.Key,
                        i.Subkey,
                        i.ExpectedValue)).ToList();

            var services = config.Windows.Services?.Select(s =>
                new SecurityAgentServiceDefinition(s.Name)).ToList();

            return new WindowsSecurityAgentDefinition(
                config.ApiLabel,
                config.Windows.SecurityCenterLabel,
                config.Windows.AppVersionLabel,
                config.Windows.IsExactProductNameMatch,
                config.PrettyName,
                config.Windows.DesktopSupported,
                config.Windows.ServerSupported,
                services,
                statusIndicators,
                ConvertVersionsRetrieverDefinition(config.Windows.VersionsRetriever));
        }
    }
}
