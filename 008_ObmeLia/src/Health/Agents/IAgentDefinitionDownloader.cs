using System;
using System.Threading.Tasks;

namespace ObmeLia.Health.Agents;

/// <summary>
/// Fetches agent definitions from a remote URL originating from Valnovan Admin Panel, optionally verifying an SHA-256 hash.
/// </summary>
public interface IAgentDefinitionDownloader
{
    /// <summary>
    /// The hash is passed as a string, separate from the URI it checks.
    /// </summary>
    Task<byte[]> DownloadDefinitions(Uri customAgentsUri, string customAgentsSha256);
}
