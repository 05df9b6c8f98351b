using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ObmeLia.Health.Agents;
using ObmeLia.Utilities.Services;
using ObmeLia.Web;
using Polly.Retry;

namespace ObmeLia.Health
{
    /// <summary>
    /// The agent definition manager under its older name: custom security agent definitions are
    /// downloaded (checked against their sha256) and used instead of the embedded ones.
    /// </summary>
    public abstract class SecurityAgentDefinitionManager<TConfig, TDefinition>
        : AgentDefinitionManager<TDefinition>, ISecurityAgentDefinitionManager<TDefinition>
        where TDefinition : class
    {
        protected SecurityAgentDefinitionManager(IBaseHTTPClient httpClient,
            AsyncRetryPolicy<HttpResponseMessage> retryPolicy, IHashingService hashingService,
            ISecurityAgentConfigService<TDefinition> securityAgentConfigService,
            IEnumerable<TDefinition> embeddedAgentDefinitions)
            : base(new AgentDefinitionDownloader(httpClient, retryPolicy, hashingService), securityAgentConfigService,
                embeddedAgentDefinitions)
        {
        }

        public Task<IEnumerable<TDefinition>> DownloadDefinitions(Uri customAgentsUri, string customAgentsSha256)
        {
            return GetRemoteDefinitions(customAgentsUri, customAgentsSha256);
        }
    }
}
