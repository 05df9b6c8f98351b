/*
 * Turns launch at login on or off for the current user by writing or deleting a value under the
 * Run key, named by the executable's file name and holding its path, and reads the setting back by
 * checking whether that value exists.
 */
using System.Net.NetworkInformation;
using System.Security.Principal;
using Microsoft.Win32;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Utilities
{
    public class ProcessUtilities
    {
        public static string LAUNCH_AT_LOGIN_SUBKEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        public static void SetLaunchAtLogin(bool enabled, IRegistryService registryService, IProcessService processService)
        {
            var executableFileName = processService.GetExecutableFileName();

            if (enabled)
            {
                registryService.SetRegistryValue(Registry.CurrentUser, LAUNCH_AT_LOGIN_SUBKEY, executableFileName, processService.GetExecutablePath());
                return;
            }

            registryService.DeleteRegistryValue(Registry.CurrentUser, LAUNCH_AT_LOGIN_SUBKEY, executableFileName);
        }

        public static bool GetLaunchAtLogin(IRegistryService registryService, IProcessService processService)
        {
            var executableFileName = processService.GetExecutableFileName();

            // Any non-null value counts as enabled, whether or not its stored path matches the
            // current executable.
            return registryService.RetrieveSubKeyRegistryValue(Registry.CurrentUser, LAUNCH_AT_LOGIN_SUBKEY, executableFileName) != null;
        }
    }
}
