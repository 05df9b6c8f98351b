using ObmeLia.Extensions;
using System.Collections.Generic;

namespace ObmeLia.Health {
	/// <summary>
	/// A security agent scanner
	/// </summary>
	public interface ISecurityAgentScanner {
		/// <summary>
		/// Get a list of active security agents
		/// </summary>
		/// <returns><seealso cref="IEnumerable{Agent}"/>The security agents</returns>
		IEnumerable<Agent> GetActiveSecurityAgents();
	}
}
