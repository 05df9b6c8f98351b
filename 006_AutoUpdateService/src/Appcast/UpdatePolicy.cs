using System;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using ObmeLia.Configuration;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;

namespace AutoUpdateService.Appcast
{
    /// <summary>
    /// What the machine's auto-update policy (HKLM <see cref="Constants.AutoUpdater.LocalMachineRegistryPath"/>)
    /// allows, and the agent watchdog that has to be stopped before the agent is updated: the crypto
    /// service, whose pipe health watchdog would otherwise restart the agent.
    /// </summary>
    public class UpdatePolicy
    {
        private static readonly ILog s_log = LogManager.GetLogger<UpdatePolicy>();

        private const string WatchdogServiceName = Constants.CryptoService.ServiceName;
        private static readonly TimeSpan WatchdogStopTimeout = TimeSpan.FromSeconds(30);

        private readonly IRegistryService _registryService;
        private readonly ISystemService _systemService;

        private bool _isAutoUpdateEnabled;

        public UpdatePolicy(IRegistryService registryService, ISystemService systemService)
        {
            _registryService = registryService;
            _systemService = systemService;
        }

        /// <summary>
        /// Reads the policy values again. Auto-update is on unless ShouldAutomaticallyUpdate is 0 or
        /// DisabledByAdministrator is 1.
        /// </summary>
        public void Reload()
        {
            _isAutoUpdateEnabled = ReadPolicyValue(Constants.AutoUpdater.ShouldAutoUpdateRegistryValueName) != 0
                && ReadPolicyValue(Constants.AutoUpdater.DisabledByAdministratorRegistryValueName) != 1;
        }

        /// <summary>
        /// True while the watchdog runs, and while the policy turns auto-update off (the watchdog may
        /// then not be stopped, so the agent can't be updated).
        /// </summary>
        public bool ShouldStopWatchdog()
        {
            return !_isAutoUpdateEnabled || _systemService.IsServiceRunning(WatchdogServiceName);
        }

        public bool TryStopWatchdog()
        {
            if (!_isAutoUpdateEnabled)
            {
                s_log.Info("Auto-update is turned off by policy");
                return false;
            }

            try
            {
                using (var watchdog = new ServiceController(WatchdogServiceName))
                {
                    watchdog.Stop();
                    watchdog.WaitForStatus(ServiceControllerStatus.Stopped, WatchdogStopTimeout);
                }

                return true;
            }
            catch (Exception e)
            {
                s_log.Warn($"Unable to stop {WatchdogServiceName}", e);
                return false;
            }
        }

        /// <summary>
        /// The installer must lie in the temp folder it was downloaded to, under the system's temp path.
        /// </summary>
        public bool IsFileInValidLocation(string path)
        {
            return File.Exists(path) && Path.GetFullPath(path).StartsWith(Path.GetTempPath(), StringComparison.OrdinalIgnoreCase);
        }

        private int? ReadPolicyValue(string name)
        {
            try
            {
                return _registryService.GetValue<int?>(RegistryHive.LocalMachine, RegistryView.Registry64, Constants.AutoUpdater.LocalMachineRegistryPath, name);
            }
            catch (Exception)
            {
                // No policy key: the defaults apply.
                return null;
            }
        }
    }
}
