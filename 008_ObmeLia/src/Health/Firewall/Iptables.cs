using ObmeLia.Logging;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Health.Firewall
{
    /// <summary>
    /// Plain iptables: on when the filter table has a rule, or a chain whose policy is not ACCEPT.
    /// </summary>
    public class Iptables(IProcessService processService = null) : IFirewall
    {
        private static readonly ILog logger = LogManager.GetLogger<Iptables>();
        private readonly IProcessService _processService = processService ?? new ProcessService();

        public bool IsEnabled()
        {
            try
            {
                return _processService.RunCommandGetOutput("iptables", "-S", true)
                    .Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                    .Any(rule => rule.StartsWith("-A ") || (rule.StartsWith("-P ") && !rule.EndsWith(" ACCEPT")));
            }
            catch (Exception ex)
            {
                logger.Debug($"iptables is not available: {ex.Message}");
                return false;
            }
        }
    }
}
