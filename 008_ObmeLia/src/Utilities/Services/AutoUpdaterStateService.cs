/*
 * Maps the auto-updater service to one of three AutoUpdaterState values through the injected
 * system service.
 */
using ObmeLia.Enums;

namespace ObmeLia.Utilities.Services
{
    public class AutoUpdaterStateService : IAutoUpdaterStateService
    {
        private readonly ISystemService _systemService;

        public AutoUpdaterStateService(ISystemService systemService)
        {
            _systemService = systemService;
        }

        public AutoUpdaterState GetAutoUpdaterState()
        {
            const string AutoUpdaterServiceName = "ElveMexUpdateService";

            // Existence is checked first, so a missing service reports ServiceNotFound rather than
            // ServiceStopped.
            if (!_systemService.DoesServiceExist(AutoUpdaterServiceName))
            {
                return AutoUpdaterState.ServiceNotFound;
            }

            return _systemService.IsServiceRunning(AutoUpdaterServiceName)
                ? AutoUpdaterState.ServiceRunning
                : AutoUpdaterState.ServiceStopped;
        }
    }
}
