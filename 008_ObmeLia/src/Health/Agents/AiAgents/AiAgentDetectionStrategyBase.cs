using System;
using System.Collections.Generic;
using System.Linq;
using ObmeLia.Configuration.Agents.AiAgents;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Health.Agents.AiAgents
{
    /// <summary>
    /// Base for strategies that identify running AI agent sessions by enumerating
    /// processes and matching their names.  Subclasses supply the matching rule and
    /// the per-match version extractor; everything else -- listing processes
    /// (optionally collapsed into a process tree), resolving SIDs, computing elapsed
    /// time, and error swallowing -- is shared.
    /// </summary>
    public abstract class AiAgentDetectionStrategyBase : IAiAgentDetectionStrategy
    {
        protected readonly AiAgentStrategyDefinition _strategy;
        protected readonly string _apiLabel;
        protected readonly IProcessService _processService;

        private readonly Func<IReadOnlyList<IProcess>> _runningProcesses;
        private readonly Func<DateTime> _getNow;

        private static readonly ILog _logger = LogManager.GetLogger<AiAgentDetectionStrategyBase>();

        /// <summary>
        /// Default for whether matched processes are collapsed into one session per
        /// process tree when the configuration doesn't explicitly override it.
        /// </summary>
        protected abstract bool DefaultCollapseProcessTree { get; }

        /// <summary>
        /// Returns true if the given process is one of this agent's session processes.
        /// </summary>
        protected abstract bool Matches(IProcess process);

        /// <summary>
        /// Derives the version string reported for a matched session.
        /// </summary>
        protected abstract string SessionVersion(IProcess process);

        protected AiAgentDetectionStrategyBase(AiAgentStrategyDefinition strategy,
            string apiLabel,
            Func<IReadOnlyList<IProcess>> runningProcesses,
            IProcessService processService,
            Func<DateTime> getNow)
        {
            _strategy = strategy;
            _apiLabel = apiLabel;
            _runningProcesses = runningProcesses;
            _processService = processService;
            // Callers that pass no clock get local wall-clock time, so elapsed seconds are
            // measured against the machine's local time.
            _getNow = getNow ?? (() => DateTime.Now);
        }

        /// <inheritdoc />
        public abstract AiAgent Detect(string userSid);

        /// <summary>
        /// Enumerates the agent's session processes that belong to the given user,
        /// optionally collapsing process trees (see <see cref="GetCollapsedSessions"/>).
        /// Returns an empty list if anything goes wrong during detection.
        /// </summary>
        protected List<AiAgentRunningSession> FindRunningSessions(string installedVersion, string userSid)
        {
            var sessions = new List<AiAgentRunningSession>();

            try
            {
                // Matching is checked before ownership, so the SID lookup only runs for processes
                // whose names already match.
                var matched = _runningProcesses()
                    .Where(p => Matches(p) && BelongsToUser(p, userSid))
                    .ToList();

                // A configured value always wins, even false; the subclass default applies only
                // when the configuration leaves this null.
                var collapse = _strategy.CollapseProcessTree ?? DefaultCollapseProcessTree;
                if (!collapse)
                {
                    foreach (var p in matched)
                    {
                        // Each uncollapsed session reports its own process's version, unlike
                        // collapsed sessions, which report the installed version.
                        var elapsedSeconds = _processService.GetProcessStartTime(p.Id)
                            .ElapsedSecondsSince(_getNow());
                        sessions.Add(new AiAgentRunningSession(SessionVersion(p), elapsedSeconds));
                    }
                    return sessions;
                }

                // Collapsed sessions report the installed version, because a tree root stands for
                // all of its matched children.
                return GetCollapsedSessions(matched, installedVersion);
            }
            catch (Exception ex)
            {
                // Any failure discards sessions already built in this call, so a partial result is
                // never returned.
                _logger.Error($"Got exception enumerating running sessions for agent '{_apiLabel}'", ex);
                return new List<AiAgentRunningSession>();
            }
        }

        /// <summary>
        /// Collapses processes whose parent process is also a matched process down
        /// to one session per tree root, using the root's process start time.
        /// </summary>
        private List<AiAgentRunningSession> GetCollapsedSessions(List<IProcess> matched, string installedVersion)
        {
            // Start times are read once per pid so parent and child comparisons use the same
            // snapshot. Duplicate pids in the list would make this throw, and the caller then
            // returns an empty list.
            var startTimeByPid = matched.ToDictionary(p => p.Id, p => _processService.GetProcessStartTime(p.Id));
            var sessions = new List<AiAgentRunningSession>();

            foreach (var process in matched)
            {
                // Only tree roots produce sessions. With A as parent of B and B as parent of C,
                // all matched, only A is reported.
                if (HasMatchedParent(process, startTimeByPid))
                {
                    continue;
                }

                var elapsedSeconds = startTimeByPid[process.Id].ElapsedSecondsSince(_getNow());
                sessions.Add(new AiAgentRunningSession(installedVersion, elapsedSeconds));
            }

            return sessions;
        }

        /// <summary>
        /// Returns true if the given process's parent is itself a matched process
        /// with a known start time that is at or before the given process's start,
        /// or if the given process's own start time is unknown.
        /// </summary>
        private bool HasMatchedParent(IProcess process, IReadOnlyDictionary<int, DateTime?> startTimeByPid)
        {
            var parentPid = _processService.GetParentProcessId(process.Id);
            // A parent that isn't matched, isn't in the map, or has no known start time leaves
            // this process as a root.
            if (parentPid == null || !startTimeByPid.TryGetValue(parentPid.Value, out var parentStart) || parentStart == null)
            {
                return false;
            }

            var processStart = startTimeByPid[process.Id];
            // The parent must have started no later than the child. A later-starting "parent"
            // suggests the parent pid was reused, so the child stays a root. If the child's own
            // start time is unknown, it is folded into the matched parent.
            return processStart == null || parentStart.Value <= processStart.Value;
        }

        /// <summary>
        /// Returns true if the given process belongs to the given SID.  Failures to
        /// resolve the owning SID are logged and treated as "not matched" so that a
        /// single un-queryable process (insufficient rights, or a process that
        /// exited) doesn't fail the entire detection.
        /// </summary>
        protected bool BelongsToUser(IProcess process, string userSid)
        {
            try
            {
                // The SID comparison ignores case, so SID strings that differ only in letter case
                // still match. A null SID never equals a non-null userSid.
                return string.Equals(_processService.GetProcessUserSid(process.Id), userSid, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                _logger.Warn($"Skipping pid {process.Id} while matching owning SID for agent '{_apiLabel}'", ex);
                return false;
            }
        }
    }
}
