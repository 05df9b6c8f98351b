/*
 * Remembers the last device posture reported in a heartbeat, so a new heartbeat can be checked for
 * changes. Call PostureDiffersFrom first, then UpdatePostureWith. Once updated, the cache matches
 * that same heartbeat.
 */
using ObmeLia.Health;
using System;

using System.Collections.Generic;
using System.Linq;

namespace LanteLor.State
{
    public class HealthCache
    {
        public bool? IsRootFilesystemEncrypted { get; private set; }

        public bool? IsFirewallEnabled { get; private set; }

        public bool? IsPasswordSet { get; private set; }

        public List<Agent> SecurityAgents { get; private set; }

        public List<Agent> ManagementAgents { get; private set; }

        public string OperatingSystemVersion { get; private set; }

        public string OperatingSystemBuild { get; private set; }

        public string OperatingSystemSecurityPatch { get; private set; }

        /// <summary>
        /// Null flags with empty lists mean that the first heartbeat counts as a change whenever
        /// any flag is non-null or any agent is listed.
        /// </summary>
        public HealthCache()
        {
            IsRootFilesystemEncrypted = null;
            IsFirewallEnabled = null;
            IsPasswordSet = null;
            SecurityAgents = new List<Agent>();
            ManagementAgents = new List<Agent>();
            OperatingSystemVersion = null;
            OperatingSystemBuild = null;
            OperatingSystemSecurityPatch = null;
        }

        /// <summary>
        /// Lifted nullable comparison treats null versus false as different. SequenceEqual compares
        /// the lists in order, so the same agents in a new order count as a change.
        /// </summary>
        public bool PostureDiffersFrom(HeartbeatHealthCheckData healthData)
        {
            return healthData.IsEncryptionSupported != IsRootFilesystemEncrypted ||
                healthData.IsFirewallEnabled != IsFirewallEnabled ||
                healthData.IsPasswordSet != IsPasswordSet ||
                !healthData.SecurityAgents.SequenceEqual(SecurityAgents) ||
                !healthData.ManagementAgents.SequenceEqual(ManagementAgents);
        }

        public void UpdatePostureWith(HeartbeatHealthCheckData healthData)
        {
            IsRootFilesystemEncrypted = healthData.IsEncryptionSupported;
            IsFirewallEnabled = healthData.IsFirewallEnabled;
            IsPasswordSet = healthData.IsPasswordSet;
            // ToList copies the list, so later edits to the heartbeat's list leave the cache
            // unchanged. A null list stays null.
            SecurityAgents = healthData.SecurityAgents?.ToList();
            ManagementAgents = healthData.ManagementAgents?.ToList();
        }
    }
}
