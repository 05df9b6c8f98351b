using ObmeLia.Configuration;

namespace ObmeLia.Health.Agents
{
    /// <summary>
    /// Reads the versions of a security agent installed on Linux.
    /// </summary>
    public interface ILinuxVersionsRetriever
        : IVersionsRetriever<LinuxSecurityAgentDefinition, SecurityAgentVersionsRetrieverDefinition>
    {
    }
}
