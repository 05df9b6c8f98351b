using ObmeLia.Logging;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Health.Firewall
{
    /// <summary>
    /// Uncomplicated Firewall: on when "ufw status" reports it active.
    /// </summary>
    public class Ufw(IProcessService processService = null) : IFirewall
    {
        private static readonly ILog logger = LogManager.GetLogger<Ufw>();
        private readonly IProcessService _processService = processService ?? new ProcessService();

        public bool IsEnabled()
        {
            try
            {
                // Substring match: "Status: inactive" does not contain "Status: active", so an
                // inactive firewall reads as disabled.
                return _processService.RunCommandGetOutput("ufw", "status", true).Contains("Status: active");
            }
            catch (Exception ex)
            {
                // Any failure to run the command reads as disabled, logged only at debug level.
                logger.Debug($"ufw is not available: {ex.Message}");
                return false;
            }
        }
    }
}
