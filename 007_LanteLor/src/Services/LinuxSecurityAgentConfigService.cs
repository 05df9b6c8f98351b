/*
 * Converts security agent config entries into Linux definitions. A config counts as supported only
 * when it has a Linux section. Each supported entry becomes a definition with its services and
 * processes, its package name and an optional versions retriever.
 */
using ObmeLia.Configuration;
using ObmeLia.Utilities.Services;

namespace LanteLor.Services;

public class LinuxSecurityAgentConfigService(IResourcesService resourceService, ISerializeService serializeService) :
    SecurityAgentConfigService<LinuxSecurityAgentConfig, LinuxSecurityAgentDefinition>(resourceService, serializeService)
{
    protected override bool IsSupportedByPlatform(LinuxSecurityAgentConfig config) => config.Linux != null;

    protected override LinuxSecurityAgentDefinition ConvertToDefinition(LinuxSecurityAgentConfig config)
    {
        // A service with no user runs as "root", and a service with null Processes gets an empty
        // process list.
        var services = config.Linux.Services.Select(s => new SecurityAgentServiceDefinition(
            s.Name,
            s.User ?? "root",
            s.LacksMainServicePid,
            s.Processes == null
                ? new List<LinuxSecurityAgentServiceProcessDefinition>()
                : s.Processes.Select(p => new LinuxSecurityAgentServiceProcessDefinition
                {
                    Name = p.Name,
                    User = p.User
                }).ToList())).ToList();

        var versionsRetrieverDefinition = ConvertVersionsRetrieverDefinition(config.Linux.VersionsRetriever);

        // A missing package name becomes an empty string.
        return new LinuxSecurityAgentDefinition
        {
            ApiLabel = config.ApiLabel,
            PrettyName = config.PrettyName,
            PackageName = config.Linux.PackageName ?? string.Empty,
            Services = services,
            VersionsRetriever = versionsRetrieverDefinition
        };
    }


    /// <summary>
    /// A null retriever config gives a null retriever definition; otherwise only its Type is kept.
    /// </summary>
    protected SecurityAgentVersionsRetrieverDefinition? ConvertVersionsRetrieverDefinition(VersionsRetrieverConfig config) {
        if (config is null)
        {
            return null;
        }

        return new SecurityAgentVersionsRetrieverDefinition(config.Type);
    }
}
