using System;
using System.Collections.Generic;
using System.Linq;
using ObmeLia.Configuration.Agents.AiAgents;
using ObmeLia.Extensions;
using ObmeLia.Utilities;

namespace ObmeLia.Health.Agents.AiAgents;

/// <summary>
/// Builds an <see cref="IAiAgentDetectionStrategy"/> from a strategy definition.
/// </summary>
public interface IAiAgentDetectionStrategyFactory
{
    /// <summary>
    /// Processes come through a delegate, so a strategy can read the list when it runs rather than
    /// when it is created.
    /// </summary>
    IAiAgentDetectionStrategy Create(
        AiAgentStrategyDefinition strategy,
        string apiLabel,
        Func<IReadOnlyList<IProcess>> runningProcesses);
}
