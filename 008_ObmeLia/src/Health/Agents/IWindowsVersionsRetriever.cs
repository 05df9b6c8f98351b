using ObmeLia.Configuration;

namespace ObmeLia.Health.Agents
{
    /// <summary>
    /// Reads the versions of a security agent installed on Windows.
    /// </summary>
    public interface IWindowsVersionsRetriever
        : IVersionsRetriever<WindowsSecurityAgentDefinition, WindowsSecurityAgentVersionsRetrieverDefinition>
    {
    }
}
