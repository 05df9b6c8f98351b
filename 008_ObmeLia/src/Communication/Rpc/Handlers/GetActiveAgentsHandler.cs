using System;
using System.Linq;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Configuration;
using ObmeLia.Configuration.Agents.AiAgents;
using ObmeLia.Health;
using ObmeLia.Health.Agents;
using ObmeLia.Health.Agents.AiAgents;
using ObmeLia.Logging;
using ObmeLia.Utilities;

namespace ObmeLia.Communication.Rpc.Handlers
{
    /// <summary>
    /// Scans for the active security, management and AI agents. The custom definitions of the
    /// request (a URL and its sha256) are offered to each definition manager, which falls back to
    /// its embedded definitions; AI agents are detected for the connecting user.
    /// </summary>
    public class GetActiveAgentsHandler : IRpcHandler
    {
        private static readonly ILog logger = LogManager.GetLogger<GetActiveAgentsHandler>();

        private readonly ISecurityAgentScanner<WindowsSecurityAgentDefinition> _securityAgentScanner;
        private readonly IAgentDefinitionManager<WindowsSecurityAgentDefinition> _securityAgentDefinitionManager;
        private readonly IAgentDefinitionManager<WindowsSecurityAgentDefinition> _managementAgentDefinitionManager;
        private readonly IAiAgentService _aiAgentService;
        private readonly IAgentDefinitionManager<AiAgentDefinition> _aiAgentDefinitionManager;

        public GetActiveAgentsHandler(
            ISecurityAgentScanner<WindowsSecurityAgentDefinition> securityAgentScanner,
            IAgentDefinitionManager<WindowsSecurityAgentDefinition> securityAgentDefinitionManager,
            IAgentDefinitionManager<WindowsSecurityAgentDefinition> managementAgentDefinitionManager,
            IAiAgentService aiAgentService,
            IAgentDefinitionManager<AiAgentDefinition> aiAgentDefinitionManager)
        {
            _securityAgentScanner = securityAgentScanner;
            _securityAgentDefinitionManager = securityAgentDefinitionManager;
            _managementAgentDefinitionManager = managementAgentDefinitionManager;
            _aiAgentService = aiAgentService;
            _aiAgentDefinitionManager = aiAgentDefinitionManager;
        }

        public async Task Handle(IRpcConnection connection)
        {
            try
            {
                var request = await connection.Receive<GetActiveAgentsRequest>();
                var url = request.CustomAgentsUrl;
                var sha256 = request.CustomAgentsSha256;
                var response = new GetActiveAgentsResponse();
                var timer = new ElapsedTimeWrapper();

                var securityAgentDefinitions = await _securityAgentDefinitionManager.GetRemoteDefinitions(url, sha256);
                using (new ThresholdTimer(logger, MetricKeys.SecurityAgentsTotal.Label, timer))
                {
                    response.SecurityAgents = (await _securityAgentScanner.GetActiveSecurityAgents(securityAgentDefinitions)).ToArray();
                }
                response.SecurityAgentScanDuration = timer.Millis;

                var managementAgentDefinitions = await _managementAgentDefinitionManager.GetRemoteDefinitions(url, sha256);
                using (new ThresholdTimer(logger, MetricKeys.ManagementAgents.Label, timer))
                {
                    response.ManagementAgents = (await _securityAgentScanner.GetActiveSecurityAgents(managementAgentDefinitions)).ToArray();
                }
                response.ManagementAgentScanDuration = timer.Millis;

                var aiAgentDefinitions = await _aiAgentDefinitionManager.GetRemoteDefinitions(url, sha256);
                using (new ThresholdTimer(logger, MetricKeys.AiAgents.Label, timer))
                {
                    response.AiAgents = _aiAgentService.GetAgentsForUser(aiAgentDefinitions, connection.ConnectingUserSid).ToArray();
                }
                response.AiAgentScanDuration = timer.Millis;

                logger.Info("Active agents scanned successfully, sending response back to client");
                await connection.Send(response);
            }
            catch (Exception ex)
            {
                await RpcUtilities.SendErrorResponse<GetActiveAgentsResponse>(connection, ex.Message, logger);
            }
        }
    }
}
