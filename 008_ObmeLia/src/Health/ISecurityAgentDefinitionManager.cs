using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObmeLia.Health
{
    /// <summary>
    /// A security agent definition manager has the respsonsibility of downloading and maintaining antivirus software
    /// definitions from a remote source. Compatible managers must use the same definitions type as the <see cref="ISecurityAgentScanner"/>
    /// implementation.
    /// </summary>
    /// <typeparam name="TSecurityAgentDefinition"></typeparam>
    public interface ISecurityAgentDefinitionManager<TSecurityAgentDefinition>
    {
        /// <summary>
        /// Downloads and gathers a list of <see cref="TSecurityAgentDefinition"/> asynchronously, considering
        /// overrides from custom versions uri and sha.
        /// </summary>
        /// <param name="customAgentsUri"></param>
        /// <param name="customAgentsSha256"></param>
        /// <returns>The list of <see cref="TSecurityAgentDefinition"/>.</returns>
        Task<IEnumerable<TSecurityAgentDefinition>> DownloadDefinitions(Uri customAgentsUri, string customAgentsSha256);
    }
}
