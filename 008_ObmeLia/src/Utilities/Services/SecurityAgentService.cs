using System;
using System.Threading.Tasks;
using ObmeLia.Health;

namespace ObmeLia.Utilities.Services;

/// <summary>
/// The agents found running on the device. The privileged service scans them, since the desktop
/// app's user may not see every service and process.
/// </summary>
public class SecurityAgentService : ISecurityAgentService
{
    private readonly IRpcClientService _rpcClientService;

    public SecurityAgentService(IRpcClientService rpcClientService)
    {
        _rpcClientService = rpcClientService;
    }

    public Task<ActiveAgentsResult> GetActiveAgents(Uri customAgentsUrl, string customAgentsSha256)
    {
        return _rpcClientService.GetActiveAgents(customAgentsUrl, customAgentsSha256);
    }
}
