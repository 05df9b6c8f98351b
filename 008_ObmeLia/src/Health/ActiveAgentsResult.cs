/*
 * Holds the agents found in three categories (security, management and AI) together with how long
 * each category's scan took, in milliseconds. The constructor turns null collections into empty
 * sequences, so consumers can enumerate any of the three properties without null checks. The
 * fields are readonly and exposed through getter-only properties. Empty supplies a result with no
 * agents and zero durations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObmeLia.Health
{
    public class ActiveAgentsResult
    {
        private readonly IEnumerable<Agent> _securityAgents;
        private readonly IEnumerable<Agent> _managementAgents;
        private readonly IEnumerable<AiAgent> _aiAgents;
        private readonly long _securityAgentScanDurationMs;
        private readonly long _managementAgentScanDurationMs;
        private readonly long _aiAgentScanDurationMs;

        public IEnumerable<Agent> SecurityAgents => _securityAgents;

        public IEnumerable<Agent> ManagementAgents => _managementAgents;

        public IEnumerable<AiAgent> AiAgents => _aiAgents;

        public long SecurityAgentScanDurationMs => _securityAgentScanDurationMs;

        public long ManagementAgentScanDurationMs => _managementAgentScanDurationMs;

        public long AiAgentScanDurationMs => _aiAgentScanDurationMs;

        /// <summary>
        /// The durations default to 0, so callers that did not time a scan still get a valid
        /// result.
        /// </summary>
        public ActiveAgentsResult(
            IEnumerable<Agent> securityAgents,
            IEnumerable<Agent> managementAgents,
            IEnumerable<AiAgent> aiAgents,
            long securityAgentScanDurationMs = 0,
            long managementAgentScanDurationMs = 0,
            long aiAgentScanDurationMs = 0)
        {
            // Only the reference is kept, not a copy, so a deferred query passed in runs again on
            // each enumeration.
            _securityAgents = securityAgents ?? Enumerable.Empty<Agent>();
            _managementAgents = managementAgents ?? Enumerable.Empty<Agent>();
            _aiAgents = aiAgents ?? Enumerable.Empty<AiAgent>();
            _securityAgentScanDurationMs = securityAgentScanDurationMs;
            _managementAgentScanDurationMs = managementAgentScanDurationMs;
            _aiAgentScanDurationMs = aiAgentScanDurationMs;
        }

        /// <summary>
        /// The property is expression-bodied, so every access builds a new instance rather than
        /// returning a shared one.
        /// </summary>
        public static ActiveAgentsResult Empty => new ActiveAgentsResult(
            Array.Empty<Agent>(),
            Array.Empty<Agent>(),
            Array.Empty<AiAgent>(),
            0,
            0,
            0);
    }
}
