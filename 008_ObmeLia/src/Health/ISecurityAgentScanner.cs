using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObmeLia.Health
{
    /// <summary>
    /// An antivirus software collector has the responsibility of analyzing the OS installed
    /// processes and services.
    /// </summary>
    /// <typeparam name="TSecurityAgentDefinition"></typeparam>
    public interface ISecurityAgentScanner<TSecurityAgentDefinition>
    {
        /// <summary>
        /// Collects a list of <see cref="Agent"/> asynchronously based on the list of given <see cref="TSecurityAgentDefinition"/>.
        /// </summary>
        /// <param name="definitions"></param>
        /// <returns>The list of <see cref="Agent"/>.</returns>
        Task<IEnumerable<Agent>> GetActiveSecurityAgents(IEnumerable<TSecurityAgentDefinition> definitions);
    }
}
