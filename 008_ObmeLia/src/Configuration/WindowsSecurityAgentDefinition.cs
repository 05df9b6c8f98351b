/*
 * Holds the settings that describe one Windows security agent: its labels, whether its name must
 * match exactly, which Windows editions it applies to, the services it requires, its registry
 * status indicators and an optional versions retriever. The constructor fills in defaults for the
 * optional arguments. After construction the display name and both lists are set even when the
 * caller passed none.
 */
using System.Collections.Generic;

namespace ObmeLia.Configuration
{
    public class WindowsSecurityAgentDefinition
    {
        public bool DesktopSupported { get; set; }
        public bool ServerSupported { get; set; }
        public string ApiLabel { get; protected set; }
        public string PrettyName { get; protected set; }
        public List<SecurityAgentServiceDefinition> RequiredServices { get; protected set; }
        public string AppVersionLabel { get; protected set; }
        public List<SecurityAgentRegistryStatusIndicatorDefinition> RegistryStatusIndicators { get; protected set; }
        /// <summary>
        /// This property has no setter, so it is fixed once the constructor runs; the other
        /// properties can still be reassigned by derived classes, or by anyone in the case of the
        /// two supported flags.
        /// </summary>
        public string SecurityCenterLabel { get; }
        public bool IsExactNameMatch { get; protected set; }
        public WindowsSecurityAgentVersionsRetrieverDefinition VersionsRetriever { get; protected set; }

        public WindowsSecurityAgentDefinition
        (
            string apiLabel,
            string securityCenterLabel,
            string appVersionLabel,
            bool isExactNameMatch,
            string? prettyName = null,
            bool desktopSupported = true,
            bool serverSupported = true,
            List<SecurityAgentServiceDefinition>? requiredServices = null,
            List<SecurityAgentRegistryStatusIndicatorDefinition>? registryStatusIndicators = null,
            WindowsSecurityAgentVersionsRetrieverDefinition? versionsRetriever = null)
        {
            ApiLabel = apiLabel;
            // The display name falls back to the API label, so an agent built with apiLabel "A"
            // and no prettyName reports PrettyName "A".
            PrettyName = prettyName ?? ApiLabel;
            SecurityCenterLabel = securityCenterLabel;
            AppVersionLabel = appVersionLabel;
            IsExactNameMatch = isExactNameMatch;
            // A missing list becomes an empty one, so callers can enumerate it without a null
            // check.
            RequiredServices = requiredServices ?? new List<SecurityAgentServiceDefinition>();
            RegistryStatusIndicators =
                registryStatusIndicators ?? new List<SecurityAgentRegistryStatusIndicatorDefinition>();
            // No default retriever is created here, so this stays null when the caller omits it.
            VersionsRetriever = versionsRetriever;
            // Both flags default to true, so a definition applies to desktop and server unless
            // told otherwise.
            DesktopSupported = desktopSupported;
            ServerSupported = serverSupported;
        }
    }
}
