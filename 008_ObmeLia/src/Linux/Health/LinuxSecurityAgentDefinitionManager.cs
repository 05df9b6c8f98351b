/*
 * Specializes the generic security agent definition manager for Linux by fixing its type arguments
 * to the Linux config and definition types. The constructor passes the HTTP client, retry policy,
 * hashing service, config service and embedded definitions to the base class unchanged and adds no
 * behavior of its own.
 */
using ObmeLia.Configuration;
using ObmeLia.Health;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities;
using ObmeLia.Web;
using Polly.Retry;
using System.Net.Http;

namespace ObmeLia.Linux.Health
{
    public class LinuxSecurityAgentDefinitionManager : SecurityAgentDefinitionManager<LinuxSecurityAgentConfig, LinuxSecurityAgentDefinition>
    {
        public LinuxSecurityAgentDefinitionManager(IBaseHTTPClient httpClient, AsyncRetryPolicy<HttpResponseMessage> retryPolicy,
                                                   IHashingService hashingService,
                                                   ISecurityAgentConfigService<LinuxSecurityAgentDefinition> securityAgentConfigService,
                                                   IEnumerable<LinuxSecurityAgentDefinition> embeddedAgentDefinitions)                                           
                                                   : base(httpClient, retryPolicy, hashingService, securityAgentConfigService, embeddedAgentDefinitions) 
        {
        }
    }
}
