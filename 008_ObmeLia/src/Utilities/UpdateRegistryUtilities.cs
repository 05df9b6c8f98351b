using Microsoft.Win32;
using ObmeLia.Configuration;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// The auto-updater's settings under the machine registry key. Writing them needs elevation,
    /// so the setter only builds the reg.exe command that the elevated helper runs.
    /// </summary>
    public static class UpdateRegistryUtilities
    {
        /// <summary>
        /// The reg.exe command that writes <paramref name="value"/> as <paramref name="valueName"/>
        /// under the auto-updater key's <paramref name="subKey"/>.
        /// </summary>
        public static string GetSetRegistryValueCommand(string valueName, string subKey, string value)
        {
            return $"REG ADD \"HKLM\\{Constants.AutoUpdater.LocalMachineRegistryPath}\\{subKey}\" /v {valueName} /t REG_SZ /d \"{value}\" /f";
        }

        /// <summary>
        /// True when an administrator has turned the automatic update service off.
        /// </summary>
        public static bool GetAutoUpdatesServiceDisabled(IRegistryService registryService)
        {
            return registryService.GetValue<int?>(RegistryHive.LocalMachine, RegistryView.Registry64,
                Constants.AutoUpdater.LocalMachineRegistryPath, Constants.AutoUpdater.DisabledByAdministratorRegistryValueName) == 1;
        }
    }
}
