/*
 * Decides which security agents from a set of definitions are running, using systemctl, find, cat
 * and process lookups through the process service. The service names of all definitions are
 * checked together. systemctl lists the ones that are active, and each active one must pass
 * main-PID checks on owner and approved executable path, unless it lacks a main PID, and then
 * checks on the processes in its cgroup. A definition is reported only when every one of its
 * services passed. Its versions come from a retriever chosen by type, or from the default
 * package-manager one.
 */
using System.Text.Json;
using ObmeLia.Configuration;
using ObmeLia.Health.Agents;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Package;
using LinuxSecurityAgentServiceProcessDefinition = ObmeLia.Configuration.LinuxSecurityAgentServiceProcessDefinition;

namespace ObmeLia.Health;

public class LinuxSecurityAgentScanner(
    IProcessService processService,
    IPackageManagerService packageManagerService,
    List<string> approvedPackageBasePaths,
    IDictionary<string, ILinuxVersionsRetriever> versionsRetrievers
    ) : ISecurityAgentScanner<LinuxSecurityAgentDefinition>
{
    private static ILog _logger = LogManager.GetLogger<LinuxSecurityAgentScanner>();
    
    private const string _unknownPidMessage = "No process found matching pid: {0}";
    private const string _systemctl = "systemctl";
    private const string _find = "find";
    private const string _cat = "cat";
    
    private readonly IProcessService _processService = processService;
    private readonly IPackageManagerService _packageManagerService = packageManagerService;
    /// <summary>
    /// Fallback retriever over the same package manager service, used when no type-specific
    /// retriever matches.
    /// </summary>
    private readonly ILinuxVersionsRetriever _defaultVersionsRetriever = new VersionsRetriever(packageManagerService);
    private readonly IDictionary<string, ILinuxVersionsRetriever> _versionsRetrievers = versionsRetrievers;
    /// <summary>
    /// Prefixes that a normalized executable path must start with to count as approved.
    /// </summary>
    private readonly List<string> _approvedPackageBasePaths = approvedPackageBasePaths;

    public async Task<IEnumerable<Agent>?> GetActiveSecurityAgents(IEnumerable<LinuxSecurityAgentDefinition> definitions)
    {
        // With no definitions no commands run, and an empty list, not null, is returned.
        if (!definitions.Any())
        {
            return [];
        }

        var collectedAgents = new List<Agent>();

        // Services are vetted once for all definitions, so a service shared by several agents is
        // checked only once.
        var servicePidPairs = GetActiveRootLevelServicesInApprovedPath(definitions);
        
        foreach (var definition in definitions)
        {
            // A definition needs every one of its services in the vetted set; with no services at
            // all, All is true and the definition is reported.
            if (definition.Services.All(s => servicePidPairs.Contains(s.Name)))
            {
                ILinuxVersionsRetriever versionsRetriever = GetVersionsRetriever(definition);
                var version = versionsRetriever.GetProductVersion(definition);
                var definitionVersions = await versionsRetriever.GetDefinitionVersions(definition.VersionsRetriever);
                // A null product version is stored as an empty string, and the agent is always
                // marked active.
                collectedAgents.Add(new Agent(definition.ApiLabel, version ?? String.Empty, true, definitions:definitionVersions));
            }
        }

        return collectedAgents;
    }

    private HashSet<string> GetActiveRootLevelServicesInApprovedPath(IEnumerable<LinuxSecurityAgentDefinition> definitions)
    {
        // DistinctBy keeps the first definition of each service name, so a later definition's user
        // and process rules for the same name are ignored.
        var allDefinitions = definitions
            .SelectMany(d => d.Services)
            .DistinctBy(s => s.Name)
            .ToDictionary(s => s.Name, s => s);

        List<string> activeServices;
        try
        {
            // A failure of systemctl or of JSON parsing yields an empty set, so no agent is
            // reported.
            activeServices = GetActiveServices(allDefinitions.Keys.ToList());
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to retrieve active services", ex);
            return [];
        }

        var activeDefinedServices = new HashSet<string>(activeServices.Count);
        
        foreach (var serviceName in activeServices)
        {
            // Only units whose reported name exactly matches a defined service name are
            // considered.
            if (!allDefinitions.TryGetValue(serviceName, out var serviceDefinition))
            {
                continue;
            }
            // With a main PID, the service must resolve to an integer PID, run as the defined user
            // and execute from an approved base path, or it is skipped before the cgroup check.
            if (!allDefinitions[serviceName].LacksMainServicePid)
            {
                var pid = GetServicePid(serviceName);
                if (pid == null || !IsRunningAsExpectedOwner(pid.Value, serviceDefinition.User) || !IsRunningFromApprovedBasePath(pid.Value))
                {
                    continue;
                }
            }
            
            if (ExpectedControlGroupProcessesRunning(serviceName, serviceDefinition))
            {
                activeDefinedServices.Add(serviceName);
            }
        }
        
        return activeDefinedServices;
    }

    private List<string> GetActiveServices(List<string> serviceNames)
    {
        if (!serviceNames.Any())
        {
            return [];
        }
        const string activeServicesCommand = "--state=active --output json";
        // For a.service and b.service this runs: systemctl list-units --state=active --output json
        // a.service b.service.
        var command = $"list-units {activeServicesCommand} {String.Join(' ', serviceNames)}";
        var serviceResult = _processService.RunCommandGetOutput(_systemctl, command);
        JsonSerializerOptions jsonSerializerOptions = new() { PropertyNameCaseInsensitive = true };
        // Case-insensitive property matching maps the JSON unit and active fields onto
        // SystemdUnit. A JSON null result throws here, and the caller catches it.
        return JsonSerializer.Deserialize<IEnumerable<SystemdUnit>>(serviceResult, jsonSerializerOptions)
            !.Where(u => u.Active == "active")
            .Select(u => u.Unit).ToList();
    }

    private class ControlGroupProcessInfo
    {
        public int ProcessId { get; set; }
        public string ProcessPath { get; set; }
    }

    /// <summary>
    /// Yields lazily, so find and cat run only while the caller enumerates the sequence, and that
    /// happens inside its try block. Non-numeric lines in cgroup.procs are skipped.
    /// </summary>
    private IEnumerable<ControlGroupProcessInfo> GetControlGroupProcesses(string serviceName)
    {
        // For x.service this matches cgroup.procs files whose parent directory is named x.service
        // anywhere under the system slice; files in sub-cgroups below it do not match.
        var findProcIdFilesCommand = $"/sys/fs/cgroup/system.slice -type f -path */{serviceName}/cgroup.procs";
        string findOutput = _processService.RunCommandGetOutput(_find, findProcIdFilesCommand);
        if (string.IsNullOrWhiteSpace(findOutput))
        {
            _logger.Warn($"No cgroup.procs files found for {serviceName}");
            yield break;
        }
        
        foreach (var cgroupProcId in ParseLineSeparatedText(findOutput))
        {
            string catOutput = _processService.RunCommandGetOutput(_cat, cgroupProcId);
            if (string.IsNullOrWhiteSpace(catOutput))
            {
                continue;
            }

            var pids = ParseLineSeparatedText(catOutput).ToList();
            foreach (var pid in pids)
            {
                if (!int.TryParse(pid, out var intPid))
                {
                    continue;
                }

                var processPath = _processService.GetFilePathFromProcessId(intPid);
                yield return new ControlGroupProcessInfo(){ProcessId = intPid, ProcessPath = processPath};
            }
        }
    }

    /// <summary>
    /// Splits on the platform newline, drops blank lines and trims the rest.
    /// </summary>
    private IEnumerable<string> ParseLineSeparatedText(string source)
        => source.Split(Environment.NewLine)
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Select(p => p.Trim());

    private bool ExpectedControlGroupProcessesRunning(string serviceName, SecurityAgentServiceDefinition serviceDefinition)
    {
        // A service with no process rules passes without reading its cgroup.
        if (!serviceDefinition.Processes.Any())
        {
            return true;
        }

        try
        {
            var controlGroupProcesses = GetControlGroupProcesses(serviceName).ToList();
            foreach (var processDefinition in serviceDefinition.Processes)
            {
                // Matching is by path suffix, so a rule named agentd matches /opt/x/bin/agentd and
                // also /opt/x/bin/myagentd.
                var matchedProcesses = controlGroupProcesses
                    .Where(p => p.ProcessPath.EndsWith(processDefinition.Name)).ToList();
                if (!matchedProcesses.Any())
                {
                    return false;
                }
                // Every matched process, not just one, must be under an approved path, and when a
                // user is given, every match must run as that user.
                if (matchedProcesses.Any(p => !PathInApprovedBasePath(p.ProcessPath)))
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(processDefinition.User) && !matchedProcesses.All(p => IsRunningAsExpectedOwner(p.ProcessId, processDefinition.User)))
                {
                    return false;
                }
            }

            return true;
        }
        catch
        {
            // An exception from find, cat, path lookup or owner lookup fails the service.
            _logger.Warn("Failed to retrieve systemd service Control Group processes");
            return false;
        }
    }

    /// <summary>
    /// int.TryParse accepts surrounding whitespace such as a trailing newline; any other
    /// non-integer output gives null.
    /// </summary>
    private int? GetServicePid(string serviceName)
    {
        const string mainPidProperty = "--property MainPID --value";
        var command = $"show {mainPidProperty} {serviceName}";
        var mainPidString = _processService.RunCommandGetOutput(_systemctl, command);
        if (int.TryParse(mainPidString, out var mainPidInteger))
        {
            return mainPidInteger;
        }
        return null;
    }

    private bool IsRunningFromApprovedBasePath(int pid)
    {
        try
        {
            string serviceFilePath = _processService.GetFilePathFromProcessId(pid);
            return PathInApprovedBasePath(serviceFilePath);
        }
        catch
        {
            _logger.Warn(string.Format(_unknownPidMessage, pid));
            return false;
        }
    }

    private bool PathInApprovedBasePath(string path)
    {
        try
        {
            // GetFullPath collapses segments such as .., so /opt/a/../../tmp/x becomes /tmp/x
            // before the prefix test.
            var fullPath = Path.GetFullPath(path);
            return _approvedPackageBasePaths.Any(fullPath.StartsWith);
        }
        catch
        {
            _logger.Warn($"Failed to sanitize path: {path}");
            return false;
        }
    }
    
    private bool IsRunningAsExpectedOwner(int pid, string expectedOwner)
    {
        try
        {
            // A process that cannot be looked up, for example one that has exited, counts as not
            // owned by the expected user.
            return _processService.GetProcessById(pid).ProcessOwner == expectedOwner;
        }
        catch
        {
            _logger.Warn(string.Format(_unknownPidMessage, pid));
            return false;
        }
    }

    private ILinuxVersionsRetriever GetVersionsRetriever(LinuxSecurityAgentDefinition securityAgentDefinition)
    {
        var versionsRetrieverDefinition = securityAgentDefinition.VersionsRetriever;
        // A missing retriever definition, a null type or an unregistered type all fall back to the
        // default retriever.
        if (versionsRetrieverDefinition?.Type == null || !_versionsRetrievers.TryGetValue(versionsRetrieverDefinition.Type, out var specificVersionsRetriever))
        {
            return _defaultVersionsRetriever;
        }
        return specificVersionsRetriever;
    }
}
