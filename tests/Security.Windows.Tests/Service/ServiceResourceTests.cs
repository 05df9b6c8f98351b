using System.Xml;
using NLog.Config;
using ObmeLia.Health.Agents.AiAgents;
using ObmeLia.Health.Agents.SecurityAgents;
using ObmeLia.Utilities.Services;

namespace Security.Windows.Tests.Service;

/// <summary>
/// The resources the service loads at start: its agent definitions and logging configuration
/// (in the service exe) and the CA roots its HTTP client pins (in the library).
/// </summary>
public class ServiceResourceTests
{
    [Fact]
    public void EmbeddedAgentDefinitionsParseAndValidate()
    {
        var resourcesService = new ResourcesService();
        var serializeService = new SerializeService();

        var security = new WindowsSecurityAgentConfigService(resourcesService, serializeService).LoadFromBytes(Resource(Scheme.Valnovan)).ToList();
        var management = new WindowsManagementAgentConfigService(resourcesService, serializeService).LoadFromBytes(Resource(Scheme.WindowsManagement)).ToList();
        var ai = new AiAgentConfigService(resourcesService).LoadFromBytes(Resource("AiAgents")).ToList();

        Assert.All(new[] { security.Count, management.Count, ai.Count }, count => Assert.True(count > 0));
        // Each versions retriever they name is one the service's scanners map.
        var retrievers = new[] { AgentDefinition.WindowsDefenderVersions, AgentDefinition.RegistryVersions, AgentDefinition.QualysCloudAgentVersions };
        Assert.All(security.Concat(management), definition => Assert.Contains(definition.VersionsRetriever.Type, retrievers));
    }

    [Fact]
    public void LoggingConfigurationAndPinnedCertificatesAreEmbedded()
    {
        var names = typeof(RpcServiceHost).Assembly.GetManifestResourceNames().Where(n => n.EndsWith("nlog.config", StringComparison.OrdinalIgnoreCase)).ToList();
        Assert.Single(names);
        using var reader = XmlReader.Create(typeof(RpcServiceHost).Assembly.GetManifestResourceStream(names[0]));
        Assert.NotEmpty(new XmlLoggingConfiguration(reader, null).LoggingRules);

        Assert.NotEmpty(new ResourcesService().LoadPinnedCaCertificatesFromResources());
    }

    /// <summary>
    /// Read as SecurityAgentService.GetAgentDefinitionManager reads it.
    /// </summary>
    private static byte[] Resource(object scheme)
    {
        using var stream = typeof(RpcServiceHost).Assembly.GetManifestResourceStream(string.Format("CryptoService.Resources.{0}.agents.json", scheme));
        using var bytes = new MemoryStream();
        stream.CopyTo(bytes);
        return bytes.ToArray();
    }
}
