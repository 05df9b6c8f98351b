/*
 * Detects active security agents on desktop Windows by combining Security Center WMI records with
 * registry lookups done by the base scanner. Definitions marked as desktop-supported are split
 * into two groups. Those with a Security Center label are matched by display name against
 * AntiVirusProduct rows, and each row's packed productState integer is decoded into providers, an
 * on/off state and a signature status. The remaining definitions go through the registry path.
 * Only products reported as on become agents, and the two result sets are merged.
 */
using ObmeLia.Configuration;
using ObmeLia.Extensions;
using ObmeLia.Health.Agents;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace ObmeLia.Health {
    public class WindowsDesktopSecurityAgentScanner : WindowsSecurityAgentScanner
    {
        private static readonly ILog _logger = LogManager.GetLogger<WindowsDesktopSecurityAgentScanner>();
        /// <summary>
        /// productState packs three bytes: provider flags in bits 16–23, the product state in bits
        /// 8–15 and the signature status in bits 0–7.
        /// </summary>
        public const int ProviderMask = 0xFF0000, ProviderShift = 16;
        public const int ProductStateMask = 0xFF00, ProductStateShift = 8;
        public const int DefinitionsMask = 0xFF;
        private readonly IWmiService _wmiService;

        public WindowsDesktopSecurityAgentScanner(IWmiService wmiService, IRegistryService registryService, IServiceController serviceController, IProcessService processService, ISystemService systemService, IDictionary<string, IWindowsVersionsRetriever> versionsRetrievers)
            : base(serviceController, registryService, processService, systemService, versionsRetrievers)
        {
            _wmiService = wmiService;
        }

        public async override Task<IEnumerable<Agent>> GetActiveSecurityAgents(IEnumerable<WindowsSecurityAgentDefinition> securityAgentDefinition)
        {
            var agents = securityAgentDefinition.Where((d) => d.DesktopSupported).ToList();

            // Single() throws if two definitions share a label, so labels must be unique among
            // desktop-supported definitions.
            var securityCenterLabels = (from a in agents where !string.IsNullOrEmpty(a.SecurityCenterLabel) select a)
                .GroupBy((a) => a.SecurityCenterLabel)
                .ToDictionary((g) => g.Key, (g) => g.Single());

            var securityCenterAgents = (await QueryActiveAntiVirusProducts(securityCenterLabels)).Select((p) => p.Agent);

            var registryAgents = await GetActiveSecurityAgentsByRegistry(from a in agents where string.IsNullOrEmpty(a.SecurityCenterLabel) select a);

            // Union drops agents that compare equal, so an agent found by both paths appears once.
            return securityCenterAgents.Union(registryAgents);
        }

        public async Task<IEnumerable<WindowsDesktopSecurityAgent>> QueryActiveAntiVirusProducts(Dictionary<string, WindowsSecurityAgentDefinition> securityAgentSecurityCenterLabels)
        {
            _logger.Info("Querying Endpoint Products...");

            var agents = new List<WindowsDesktopSecurityAgent>();

            // Any failure while handling a row, such as an unparsable productState or a null
            // displayName reaching TryGetValue, jumps to the general catch and ends the loop, but
            // the agents gathered so far are still returned.
            try
            {
                var elements = _wmiService.RetrieveValuesFromWmi(
                    @"\\.\root\SecurityCenter2",
                    "Select displayName, productState, instanceGuid From AntiVirusProduct",
                    new List<string> { "displayName", "productState", "instanceGuid" }
                );

                foreach (var element in elements)
                {
                    var displayName = element["displayName"]?.Trim();
                    // Braces are stripped from the GUID, and a missing GUID becomes an empty
                    // string.
                    var instanceGuid = element["instanceGuid"]?.Trim(new char[] { '{', '}' }) ?? string.Empty;
                    var productState = int.Parse(element["productState"]);

                    WindowsSecurityAgentDefinition agentDefinition = null;

                    // A display name with no matching label leaves agentDefinition null, so that
                    // product is skipped.
                    securityAgentSecurityCenterLabels.TryGetValue(displayName, out agentDefinition);

                    if (agentDefinition != null)
                    {
                        var productStatus = ExtractProductState(productState);
                        if (productStatus == WSC_SECURITY_PROVIDER_PRODUCT_STATE.On)
                        {
                            // The version and definitions are fetched only for matched products
                            // that are on, and each product is awaited in turn.
                            var version = GetSecurityAgentVersion(agentDefinition);
                            var definitions = await GetDefinitionVersions(agentDefinition);

                            var agent = new WindowsDesktopSecurityAgent(
                                    displayName,
                                    ExtractProvider(productState),
                                    productStatus,
                                    ExtractSignatureStatus(productState),
                                    version,
                                    instanceGuid,
                                    agentDefinition,
                                    definitions);

                            agents.Add(agent);

                            _logger.Debug(agent.ToString());
                        }
                    }
                }

            }
            catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.InvalidNamespace)
            {
                //Normal. Just means there are no records.
                _logger.Debug(String.Format("Skipping security agent collection due to missing namespace {0}", "\\\\.\\root\\SecurityCenter2"));
            }
            catch (Exception ex)
            {
                _logger.ErrorAndReport("Error parsing AntiVirusProduct table", ex);
            }

            return agents;
        }

        public IList<WSC_SECURITY_PROVIDER> ExtractProvider(int productState)
        {
            // Example: for 0x061000, (0x061000 & 0xFF0000) >> 16 gives 0x06.
            var providerValue = (productState & ProviderMask) >> ProviderShift;

            if (providerValue == 0)
            {
                return new List<WSC_SECURITY_PROVIDER>() { WSC_SECURITY_PROVIDER.None };
            }

            var providers = new List<WSC_SECURITY_PROVIDER>();

            // Every enum value that shares a bit with providerValue is added, so one byte can
            // yield several providers. A zero byte returns only None.
            foreach (var f in Enum.GetValues(typeof(WSC_SECURITY_PROVIDER)).Cast<WSC_SECURITY_PROVIDER>())
            {
                if ((providerValue & (int)f) != 0)
                {
                    providers.Add(f);
                }
            }

            return providers;
        }

        public WSC_SECURITY_PROVIDER_PRODUCT_STATE ExtractProductState(int productState)
        {
            // Because >> binds tighter than &, this tests bit 0x10 of the state byte (0x1000
            // overall). For 0x061000 the byte is 0x10, which gives On; for 0x060100 it is 0x01,
            // which gives Off.
            if (((productState & ProductStateMask) >> ProductStateShift & ProviderShift) != 0)
            {
                return WSC_SECURITY_PROVIDER_PRODUCT_STATE.On;
            }

            return WSC_SECURITY_PROVIDER_PRODUCT_STATE.Off;
        }

        public WSC_SECURITY_SIGNATURE_STATUS ExtractSignatureStatus(int productState)
        {
            // Any nonzero low byte counts as out of date. For 0x061000 the low byte is 0x00, which
            // gives UpToDate.
            if ((productState & DefinitionsMask) == 0)
            {
                return WSC_SECURITY_SIGNATURE_STATUS.UpToDate;
            }

            return WSC_SECURITY_SIGNATURE_STATUS.OutOfDate;
        }
    }
}
