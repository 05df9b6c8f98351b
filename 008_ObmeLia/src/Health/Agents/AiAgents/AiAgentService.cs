/*
 * Gathers the AI agents detected for one user by running every strategy of each definition and
 * keeping the non-null results. The running-process list is fetched at most once, shared by all
 * detectors through a delegate, and disposed afterwards only if some detector read it. A failing
 * detection is logged and the remaining strategies still run.
 */
using System;
using System.Collections.Generic;
using ObmeLia.Configuration;
using ObmeLia.Configuration.Agents.AiAgents;
using ObmeLia.Extensions;
using ObmeLia.Logging;

namespace ObmeLia.Health.Agents.AiAgents
{
    public class AiAgentService : IAiAgentService
    {
        private readonly IAiAgentDetectionStrategyFactory _factory;
        private readonly IProcessFactory _processFactory;
        private static readonly ILog _logger = LogManager.GetLogger<AiAgentService>();

        public AiAgentService(IAiAgentDetectionStrategyFactory factory, IProcessFactory processFactory)
        {
            _factory = factory;
            _processFactory = processFactory;
        }

        public IEnumerable<AiAgent> GetAgentsForUser(
            IEnumerable<AiAgentDefinition> definitions,
            string userSid)
        {
            var result = new List<AiAgent>();

            // An empty SID only logs a warning; detection still proceeds with it.
            if (string.IsNullOrEmpty(userSid))
            {
                _logger.Warn("User SID is empty - some AI agent detection may not function correctly");
            }

            // Lazy defers the process query until a detector first reads it, so definitions that
            // never inspect processes avoid the cost.
            var runningProcesses = new Lazy<IReadOnlyList<IProcess>>(
                () => _processFactory.GetProcesses());

            try
            {
                // Null definitions yield an empty result.
                foreach (var def in definitions ?? new List<AiAgentDefinition>())
                {
                    foreach (var strat in def.Strategies)
                    {
                        var singleStrategyDetector = _factory.Create(
                            strat, def.ApiLabel, () => runningProcesses.Value);

                        // A null detector means the factory could not build one for this strategy,
                        // so the strategy is skipped.
                        if (singleStrategyDetector == null) continue;

                        try
                        {
                            var agent = singleStrategyDetector.Detect(userSid);
                            if (agent != null)
                            {
                                result.Add(agent);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logging instead of rethrowing keeps agents already found and lets
                            // later strategies run.
                            _logger.Error($"Detection for AI agent '{def.PrettyName}' failed", ex);
                        }
                    }
                }
            }
            finally
            {
                // IsValueCreated avoids querying processes only to dispose them.
                if (runningProcesses.IsValueCreated)
                {
                    foreach (var process in runningProcesses.Value)
                    {
                        process.Dispose();
                    }
                }
            }

            return result;
        }
    }
}
