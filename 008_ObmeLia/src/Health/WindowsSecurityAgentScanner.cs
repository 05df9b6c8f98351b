/*
 * Decides which Windows security agents are active by checking each definition's registry
 * indicators and required services, then attaches a product version and definition versions to
 * each agent that passes. Subclasses implement GetActiveSecurityAgents and can call
 * GetActiveSecurityAgentsByRegistry. That method takes the running-service snapshot and the
 * approved base paths once per call, then tests the definitions one by one. A required service
 * counts only if it is running, its start account is on the approved owner list, and its
 * executable path starts with an approved folder. Version lookups use the retriever registered for
 * the definition's VersionsRetriever.Type, or a registry-based default.
 */
using ObmeLia.Configuration;
using ObmeLia.Extensions;
using ObmeLia.Health.Agents;
using ObmeLia.Logging;
using ObmeLia.Utilities.Models;
using ObmeLia.Utilities.Services;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace ObmeLia.Health
{
    public abstract class WindowsSecurityAgentScanner : ISecurityAgentScanner<WindowsSecurityAgentDefinition>
    {
        private readonly IServiceController _serviceController;
        private readonly IRegistryService _registryService;
        private readonly IProcessService _processService;
        private readonly ISystemService _systemService;
        /// <summary>
        /// Keyed by a definition's VersionsRetriever.Type; a missing or unregistered type uses
        /// _defaultVersionsRetriever instead.
        /// </summary>
        private readonly IDictionary<string, IWindowsVersionsRetriever> _versionsRetrievers;
        private readonly IWindowsVersionsRetriever _defaultVersionsRetriever;
        private static readonly ILog logger = LogManager.GetLogger<WindowsSecurityAgentScanner>();

        //
        // Interface implementation
        //

        public abstract Task<IEnumerable<Agent>> GetActiveSecurityAgents(IEnumerable<WindowsSecurityAgentDefinition> securityAgentDefinition);

        //
        // Constructor
        //

        public WindowsSecurityAgentScanner(IServiceController serviceController, IRegistryService registryService, IProcessService processService, ISystemService systemService, IDictionary<string, IWindowsVersionsRetriever> versionRetrievers)
        {
            _serviceController = serviceController;
            _registryService = registryService;
            _processService = processService;
            _systemService = systemService;
            // A null map becomes empty, so GetVersionsRetriever can call TryGetValue without a
            // null check and fall through to the default.
            _versionsRetrievers = versionRetrievers ?? new Dictionary<string, IWindowsVersionsRetriever>();
            _defaultVersionsRetriever = new VersionsRetriever(registryService);
        }

        //
        // Protected
        //

        protected string GetSecurityAgentVersion(WindowsSecurityAgentDefinition securityAgentDefinition)
        {
            return GetVersionsRetriever(securityAgentDefinition).GetProductVersion(securityAgentDefinition);
        }

        /// <summary>
        /// The retriever gets only the definition's VersionsRetriever settings, whereas
        /// GetSecurityAgentVersion passes the whole definition.
        /// </summary>
        protected Task<IEnumerable<SecurityAgentDefinitionVersion>> GetDefinitionVersions(WindowsSecurityAgentDefinition securityAgentDefinition)
        {
            return GetVersionsRetriever(securityAgentDefinition).GetDefinitionVersions(securityAgentDefinition.VersionsRetriever);
        }

        protected async Task<IEnumerable<Agent>> GetActiveSecurityAgentsByRegistry(IEnumerable<WindowsSecurityAgentDefinition> supportedSecurityAgentDefinitions)
        {
            var agents = new List<Agent>();
            // Returning early skips querying services and building the base-path list.
            if (!supportedSecurityAgentDefinitions.Any())
            {
                return agents;
            }

            // Only services running at this moment are kept, keyed by name, so each
            // required-service check is a dictionary lookup against one shared snapshot.
            var runningServices = _serviceController.GetServices()
                .Where(s => s.Status == ServiceControllerStatus.Running)
                .ToDictionary(s => s.ServiceName, s => s);

            // Built once and shared by every service check in the loop below.
            var approvedServiceBasePaths = GetApprovedBasePaths();

            using (var securityAgentDefitionsEnumerator = supportedSecurityAgentDefinitions.GetEnumerator())
            {
                bool haveMoreElements = true;

                while (haveMoreElements)
                {
                    WindowsSecurityAgentDefinition securityAgentDefinition = null;
                    bool hasRegistryDefinition = false;
                    bool hasServiceDefinition = false;

                    // The enumerator is driven by hand; the loop ends when MoveNext reports no
                    // further definitions.
                    haveMoreElements = securityAgentDefitionsEnumerator.MoveNext();
                    if (haveMoreElements == false)
                    {
                        break;
                    }

                    securityAgentDefinition = securityAgentDefitionsEnumerator.Current;
                    // A null or empty list counts as no indicator of that kind.
                    hasRegistryDefinition = securityAgentDefinition.RegistryStatusIndicators?.Any() ?? false;
                    hasServiceDefinition = securityAgentDefinition.RequiredServices?.Any() ?? false;

                    if (hasRegistryDefinition == false && hasServiceDefinition == false)
                    {
                        logger.Warn($"Skipping agent definition due to lack of service or registry indicators: {securityAgentDefinition.ApiLabel}");
                        continue;
                    }

                    // When a definition has both kinds, both must pass; the registry is checked
                    // first, so services are never inspected for an agent the registry rules out.
                    if (hasRegistryDefinition && IsAgentPresentByRegistry(securityAgentDefinition.RegistryStatusIndicators) == false)
                    {
                        continue;
                    }

                    // All stops at the first required service that fails, so only that service's
                    // reason is logged.
                    if (hasServiceDefinition && securityAgentDefinition.RequiredServices.All(s => IsServiceValidAndRunning(s, runningServices, approvedServiceBasePaths)) == false)
                    {
                        continue;
                    }

                    // Logic
                    var packageVersion = GetSecurityAgentVersion(securityAgentDefinition);
                    // Versions are awaited one definition at a time, keeping agents in definition
                    // order.
                    IEnumerable<SecurityAgentDefinitionVersion> versions = await GetDefinitionVersions(securityAgentDefinition);

                    // Output
                    var agent = new Agent(securityAgentDefinition.ApiLabel, packageVersion, true, null, versions);
                    agents.Add(agent);
                }
            }

            // If there were two AV agents found (same product label for different versions: X86 and X64),
            // return the agent that has a non-empty version, or else the first one
            return agents
                .GroupBy(agent => agent.ProductLabel)
                .Select(group => group.FirstOrDefault(agent => !string.IsNullOrEmpty(agent.Version)) ?? group.First())
                .ToList();
        }

        /// <summary>
        /// Indicators are tested in order against both registry views. One with an expected value
        /// passes if either view returns exactly that string. One without an expected value ends
        /// the check: the result is whether either view has any value, and later indicators are
        /// ignored. Example: [A expects "1", B no expectation, C expects "2"]: if A matches, the
        /// answer depends only on B, and C is never read.
        /// </summary>
        private bool IsAgentPresentByRegistry(List<SecurityAgentRegistryStatusIndicatorDefinition> registryStatusIndicators)
        {
            foreach (var registryStatusIndicator in registryStatusIndicators)
            {
                var x32Value = GetRegistryStatusIndicatorValue(registryStatusIndicator, RegistryView.Registry32);
                var x64Value = GetRegistryStatusIndicatorValue(registryStatusIndicator, RegistryView.Registry64);

                if (registryStatusIndicator.ExpectedValue == null)
                {
                    return x32Value != null || x64Value != null;
                }

                // Fails when neither the 32-bit nor the 64-bit value equals the expected string
                // (ordinal, case-sensitive).
                if (registryStatusIndicator.ExpectedValue != null && registryStatusIndicator.ExpectedValue != x32Value && registryStatusIndicator.ExpectedValue != x64Value)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Any exception from the registry read is treated as a missing value, so one unreadable
        /// view neither ends the scan nor hides the other view.
        /// </summary>
        private string GetRegistryStatusIndicatorValue(SecurityAgentRegistryStatusIndicatorDefinition registryStatusIndicator, RegistryView view)
        {
            try
            {
                return _registryService.RetrieveSubKeyRegistryValue(registryStatusIndicator.Root, view, registryStatusIndicator.Key, registryStatusIndicator.SubKey);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Missing retriever settings, a null Type, or an unregistered Type all fall back to the
        /// default retriever.
        /// </summary>
        private IWindowsVersionsRetriever GetVersionsRetriever(WindowsSecurityAgentDefinition securityAgentDefinition)
        {
            var versionsRetriever = securityAgentDefinition.VersionsRetriever;

            if (versionsRetriever == null || versionsRetriever.Type == null)
            {
                return _defaultVersionsRetriever;
            }

            if (_versionsRetrievers.TryGetValue(versionsRetriever.Type, out IWindowsVersionsRetriever retriever))
            {
                return retriever;
            }

            return _defaultVersionsRetriever;
        }

        private bool IsServiceValidAndRunning(SecurityAgentServiceDefinition service, Dictionary<string, IServiceController> runningServices, List<string> approvedBasePaths)
        {
            string serviceName = service.Name;
            // The name is compared with the snapshot's default string comparer, so it must match
            // the service name's case exactly.
            if (runningServices.ContainsKey(serviceName) == false)
            {
                return false;
            }

            try
            {
                ServiceProcessInfo serviceProcessInfo = _systemService.GetServiceProcessInfo(serviceName);

                // Both the process lookup and the path lookup happen before either rule is
                // checked, so a failure in either ends in the catch below.
                IProcess process = _processService.GetProcessById((int) serviceProcessInfo.ProcessId);
                string processPath = _processService.GetFilePathFromProcess(process);

                // The owner rule is checked before the path rule; a service failing both logs only
                // the owner warning.
                if (!IsAllowedServiceOwner(serviceProcessInfo.ServiceStartName))
                {
                    logger.Warn($"Found running service {serviceName}, but with invalid owner {serviceProcessInfo.ServiceStartName}");
                    return false;
                }

                if (!IsAllowedExePath(processPath, approvedBasePaths))
                {
                    logger.Warn($"Found running service {serviceName}, but with invalid path {processPath}");
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                // Any lookup failure is logged and treated as the service not being valid.
                logger.Error($"Error retrieving process path and owner for service {serviceName}", e);
                return false;
            }
        }

        private bool IsAllowedServiceOwner(string owner)
        {
            // Exact, case-insensitive match of the service start account against the configured
            // list.
            return Constants.SecurityAgents.ApprovedServiceOwners.Any(a => a.Equals(owner, StringComparison.InvariantCultureIgnoreCase));
        }

        private bool IsAllowedExePath(string path, List<string> approvedBasePaths)
        {
             // Case-insensitive prefix match. Null bases are skipped. Because every base ends in a
             // backslash, "C:\Program Files\" does not accept "C:\Program FilesX\a.exe".
             return approvedBasePaths.Any(p => p != null && path.StartsWith(p, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Up to four roots: the 64-bit Program Files from ProgramW6432, the x86 Program Files
        /// folder, the common application data folder, and windir if it can be read.
        /// </summary>
        private List<string> GetApprovedBasePaths()
        {
            var result = new List<string>();
            var programW6432Path = Environment.GetEnvironmentVariable("ProgramW6432", EnvironmentVariableTarget.Process);
            var programFilesX86Path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            var systemDrivePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string winDirPath = null;

            try
            {
                winDirPath = Environment.GetEnvironmentVariable("windir");
            } catch (Exception e)
            {
                logger.Warn($"Unable to get windows folder location", e);
            }

            // Replaces the empty list created above; a null from ProgramW6432 stays in the list as
            // null and is skipped by IsAllowedExePath.
            result = new List<string>
            {
                AddTrailingBackslashIfMissing(programW6432Path),
                AddTrailingBackslashIfMissing(programFilesX86Path),
                AddTrailingBackslashIfMissing(systemDrivePath),
            };

            // windir is added only when it was read, so the list holds three or four entries.
            if (winDirPath != null)
            {
                result.Add(AddTrailingBackslashIfMissing(winDirPath));
            }

            return result;
        }

        /// <summary>
        /// Null passes through unchanged; "C:\Windows" becomes "C:\Windows\", while "C:\Windows\"
        /// is returned as is.
        /// </summary>
        private static string AddTrailingBackslashIfMissing(string path)
        {
            if (path == null)
            {
                return path;
            }

            if (path.EndsWith("\\"))
            {
                return path;
            }

            return path + "\\";
        }
    }
}
