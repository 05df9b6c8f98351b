/*
 * Gets active security agents, given a custom agents URL and its SHA-256.
 */
using System;
using System.Threading.Tasks;
using ObmeLia.Health;

namespace ObmeLia.Utilities.Services;

public interface ISecurityAgentService
{
    Task<ActiveAgentsResult> GetActiveAgents(Uri customAgentsUrl, string customAgentsSha256);
}
