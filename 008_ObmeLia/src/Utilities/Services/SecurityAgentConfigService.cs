using System.Reflection;
using ObmeLia.Configuration;
using ObmeLia.Health.Agents;

namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Reads security agent definitions from a security agents JSON document
    /// (<see cref="SecurityAgentResources{TConfig}"/>): the agent config service under its older
    /// name, with the stream and embedded-resource entry points its callers use.
    /// </summary>
    public abstract class SecurityAgentConfigService<TConfig, TDefinition>
        : AgentConfigService<TConfig, TDefinition>, ISecurityAgentConfigService<TDefinition>
        where TConfig : SecurityAgentConfig
        where TDefinition : class
    {
        private readonly ISerializeService _serializeService;

        protected SecurityAgentConfigService(IResourcesService resourcesService, ISerializeService serializeService)
            : base(resourcesService)
        {
            _serializeService = serializeService;
        }

        /// <summary>
        /// Loads the definitions embedded in the program under the resource's path.
        /// </summary>
        public IEnumerable<TDefinition> LoadFromResource(Uri resource)
        {
            return LoadFromResource(resource, Assembly.GetEntryAssembly());
        }

        public IEnumerable<TDefinition> LoadFromStream(Stream jsonStream)
        {
            using var bytes = new MemoryStream();
            jsonStream.CopyTo(bytes);
            return LoadFromBytes(bytes.ToArray());
        }

        protected override List<TConfig> ExtractConfigsFromBytes(byte[] jsonBytes)
        {
            return _serializeService.ReadObjectFromBytes<SecurityAgentResources<TConfig>>(jsonBytes).SecurityAgents;
        }
    }
}
