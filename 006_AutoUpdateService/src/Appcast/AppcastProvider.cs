using System.Threading.Tasks;
using ObmeLia.Utilities.Services;

namespace AutoUpdateService.Appcast
{
    /// <summary>
    /// Acts on the agent that the appcast's installer updates.
    /// </summary>
    public class AppcastProvider
    {
        private const string AgentProcessName = "HealthAgent";

        private readonly IProcessService _processService;

        public AppcastProvider(IProcessService processService)
        {
            _processService = processService;
        }

        /// <summary>
        /// Ends the agent's process, so the installer can replace its files.
        /// </summary>
        public Task StopAgentAsync()
        {
            return Task.Run(() => _processService.TerminateProcess(AgentProcessName));
        }
    }
}
