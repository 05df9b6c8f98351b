using ObmeLia.Logging;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Health.Firewall
{
    /// <summary>
    /// firewalld: on when "firewall-cmd --state" reports it running.
    /// </summary>
    public class Firewalld(IProcessService processService = null) : IFirewall
    {
        private static readonly ILog logger = LogManager.GetLogger<Firewalld>();
        private readonly IProcessService _processService = processService ?? new ProcessService();

        public bool IsEnabled()
        {
            try
            {
                // Output is trimmed before the exact match, so a trailing newline still matches
                // but a state such as "not running" does not.
                return _processService.RunCommandGetOutput("firewall-cmd", "--state", true).Trim() == "running";
            }
            catch (Exception ex)
            {
                // Any failure to run the command reads as disabled, logged only at debug level.
                logger.Debug($"firewalld is not available: {ex.Message}");
                return false;
            }
        }
    }
}
