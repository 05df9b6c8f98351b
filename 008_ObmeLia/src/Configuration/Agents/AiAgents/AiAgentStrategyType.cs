/*
 * Declares three two-valued enums: a strategy type, the version key to read, and a version
 * strategy.
 */
#region 

using static ObmeLia.Remediation.RemediationEntities;
using JetBrains.Annotations;

#endregion

namespace ObmeLia.Configuration.Agents.AiAgents
{
    public enum AiAgentStrategyType
    {
        Msix,
        Manual,
    }

    public enum AiAgentVersionKey
    {
        ProductVersion,
        FileVersion,
    }

    public enum AiAgentVersionStrategy
    {
        Embedded,
        SymlinkPath,
    }
}
