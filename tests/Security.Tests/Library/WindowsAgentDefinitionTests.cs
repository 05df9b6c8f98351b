using ObmeLia.Health.Agents.SecurityAgents;
using ObmeLia.Utilities.Services;

namespace Security.Tests.Library;

public class WindowsAgentDefinitionTests
{
    private static WindowsSecurityAgentConfigService ConfigService() => new(new ResourcesService(), new SerializeService());

    /// <summary>
    /// Only entries with a "windows" section are returned. The Linux-only entry is skipped, not
    /// treated as an error.
    /// </summary>
    [Fact]
    public void WindowsAgentsAreReadAndOthersSkipped()
    {
        var definitions = ConfigService().LoadAgentDefinitions("""
            { "version": 1, "security_agents": [
              { "api_label": "windows-defender", "pretty_name": "Windows Defender",
                "windows": { "desktop_supported": true, "server_supported": false,
                  "services": [ { "name": "WinDefend" } ],
                  "versions_retriever": { "type": "WindowsDefenderVersionsRetriever" } } },
              { "api_label": "linux-only", "pretty_name": "Linux only" } ] }
            """).ToList();

        var defender = Assert.Single(definitions);
        Assert.Equal("windows-defender", defender.ApiLabel);
        Assert.True(defender.DesktopSupported);
        Assert.False(defender.ServerSupported);
        Assert.Equal("WinDefend", Assert.Single(defender.RequiredServices).Name);
        Assert.Equal("WindowsDefenderVersionsRetriever", defender.VersionsRetriever.Type);
    }

    [Fact]
    public void AServiceWithoutANameIsRejected()
    {
        // ToList forces the enumeration, so a service with no "name" throws inside the assertion.
        Assert.ThrowsAny<Exception>(() => ConfigService().LoadAgentDefinitions("""
            { "version": 1, "security_agents": [
              { "api_label": "broken", "pretty_name": "Broken",
                "windows": { "desktop_supported": true, "server_supported": true, "services": [ { "user": "x" } ] } } ] }
            """).ToList());
    }
}
