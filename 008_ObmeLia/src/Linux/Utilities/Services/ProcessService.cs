using System.Diagnostics;
using System.Reflection;

namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// The Linux half of the process service: the members that depend on the platform.
    /// </summary>
    public partial class ProcessService
    {
        public string GetAssemblyName()
        {
            return Assembly.GetEntryAssembly()?.GetName().Name;
        }

        public string GetExecutablePath()
        {
            return Environment.ProcessPath;
        }

        public bool IsRunning(string processName)
        {
            return Process.GetProcessesByName(processName).Length > 0;
        }

        public void TerminateProcess(string processName)
        {
            foreach (var process in Process.GetProcessesByName(processName))
            {
                process.Kill();
            }
        }

        public void StartProcessViaControlPanel(string controlPanelProcess)
        {
            throw new PlatformNotSupportedException("There is no control panel on Linux");
        }

        public void StartUriProcess(string uri)
        {
            OpenWebpageUsingUrl(uri);
        }

        /// <summary>
        /// The systemd unit the process runs in, read from its control group
        /// (e.g. "0::/system.slice/cron.service" gives "cron.service"); null outside a service.
        /// </summary>
        public string GetServiceNameFromPid(int pid)
        {
            return File.ReadLines($"/proc/{pid}/cgroup")
                .Select(line => line.Split('/').Last())
                .FirstOrDefault(name => name.EndsWith(".service"));
        }

        /// <summary>
        /// The agent runs as root, so the command runs as it is.
        /// </summary>
        public void RunCommandWithAdminElevation(string command, string arguments = "")
        {
            RunCommandGetOutput(command, arguments, true);
        }

        public void OpenWebpageUsingUrl(string url)
        {
            Process.Start(new ProcessStartInfo("xdg-open", url) { UseShellExecute = false })?.Dispose();
        }
    }
}
