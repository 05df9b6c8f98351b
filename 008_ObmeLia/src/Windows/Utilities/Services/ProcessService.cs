using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Text;

namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// The Windows half of the process service: the members that depend on the platform.
    /// </summary>
    public partial class ProcessService
    {
        private const string Cimv2Scope = @"\\.\root\cimv2";

        private readonly IWin32Wrapper _win32Wrapper;
        private readonly IMarshalWrapper _marshalWrapper;
        private readonly IWmiService _wmiService;

        /// <summary>
        /// Each dependency is optional and falls back to the real implementation, so callers can
        /// pass fakes for any subset.
        /// </summary>
        public ProcessService(IWin32Wrapper win32Wrapper = null, IMarshalWrapper marshalWrapper = null, IWmiService wmiService = null)
        {
            _win32Wrapper = win32Wrapper ?? new Win32Wrapper();
            _marshalWrapper = marshalWrapper ?? new MarshalWrapper();
            _wmiService = wmiService ?? new WmiService();
        }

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
            // Each returned Process holds a handle, so all are disposed before returning. The
            // array length still counts them after disposal.
            var processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
            {
                process.Dispose();
            }

            return processes.Length > 0;
        }

        public void TerminateProcess(string processName)
        {
            // An exception from Kill ends the loop, so later processes with the same name keep
            // running.
            foreach (var process in Process.GetProcessesByName(processName))
            {
                using (process)
                {
                    process.Kill();
                }
            }
        }

        public void StartProcessViaControlPanel(string controlPanelProcess)
        {
            // control.exe is taken from the System32 path rather than found through the search
            // path.
            Process.Start(Path.Combine(SystemUtilities.GetSystem32Path(), "control.exe"), controlPanelProcess)?.Dispose();
        }

        public void StartUriProcess(string uri)
        {
            // UseShellExecute makes Windows open the URI with its registered handler. Without it,
            // the string would be started as an executable.
            Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true })?.Dispose();
        }

        public string GetServiceNameFromPid(int pid)
        {
            // The pid is an int, so interpolating it cannot change the query. With no matching
            // service, FirstOrDefault gives null.
            var services = _wmiService.RetrieveValuesFromWmi(Cimv2Scope, $"SELECT Name FROM Win32_Service WHERE ProcessId = {pid}", new List<string> { "Name" });
            return services.Select(service => service["Name"]).FirstOrDefault();
        }

        /// <summary>
        /// Starts the command through the elevation prompt and waits for it to end.
        /// </summary>
        public void RunCommandWithAdminElevation(string command, string arguments = "")
        {
            // The runas verb only takes effect through the shell, so UseShellExecute is required.
            // Process.Start may return null, and then there is nothing to wait for.
            using var process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = true, Verb = "runas" });
            process?.WaitForExit();
        }

        public void OpenWebpageUsingUrl(string url)
        {
            StartUriProcess(url);
        }

        public DateTime? GetProcessStartTime(int processId)
        {
            try
            {
                // The three caught types cover a pid with no process, a process that has ended,
                // and a start time that cannot be read. All of them give null.
                using var process = Process.GetProcessById(processId);
                return process.StartTime;
            }
            catch (Exception e) when (e is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception)
            {
                return null;
            }
        }

        public int? GetParentProcessId(int processId)
        {
            using var processHandle = OpenProcess(processId);
            if (!processHandle.IsValid)
            {
                return null;
            }

            var information = new PROCESS_BASIC_INFORMATION();
            var status = _win32Wrapper.NtQueryInformationProcess(processHandle.Handle, ProcessInformationClass.ProcessBasicInformation,
                ref information, _marshalWrapper.SizeOf(typeof(PROCESS_BASIC_INFORMATION)), out _);
            // A status of 0 is success. Any other NTSTATUS gives null rather than the zeroed
            // structure.
            return status == 0 ? (int)information.InheritedFromUniqueProcessId : null;
        }

        public string GetProcessUserSid(int processId)
        {
            return WithProcessToken(processId, identity => identity.User?.Value);
        }

        public string GetPackageFamilyNameFromProcessId(int processId)
        {
            using var processHandle = OpenProcess(processId);
            if (!processHandle.IsValid)
            {
                return null;
            }

            // This is a two-call pattern. The first call has no buffer and only reports the needed
            // length in characters.
            uint length = 0;
            var result = _win32Wrapper.GetPackageFamilyName(processHandle.Handle, ref length, null);
            // Any result other than "buffer too small" means there is no family name to read.
            if (result != Win32Errors.ERROR_INSUFFICIENT_BUFFER)
            {
                // APPMODEL_ERROR_NO_PACKAGE, or the process could not be read.
                return null;
            }

            var familyName = new StringBuilder((int)length);
            // The second call fills the buffer sized from the first call, and 0 means success.
            return _win32Wrapper.GetPackageFamilyName(processHandle.Handle, ref length, familyName) == 0 ? familyName.ToString() : null;
        }

        public IWindowsIdentity GetProcessTokenIdentity(int processId)
        {
            return WithProcessToken(processId, identity =>
                new ProcessTokenIdentity(identity.User?.Value, new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator)));
        }

        private IntPtrWrapper OpenProcess(int processId)
        {
            // Only limited query rights are asked for, which is all the token and package queries
            // need. The handle is closed when the wrapper is disposed.
            var handle = _win32Wrapper.OpenProcess(ProcessAccessRights.PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            return new IntPtrWrapper(handle, h => _win32Wrapper.CloseHandle(h));
        }

        /// <summary>
        /// Reads the process's token as a WindowsIdentity; null when the process or its token
        /// cannot be opened.
        /// </summary>
        private T WithProcessToken<T>(int processId, Func<WindowsIdentity, T> read) where T : class
        {
            using var processHandle = OpenProcess(processId);
            // Because of the short-circuit, the token is opened only when the process handle is
            // valid.
            if (!processHandle.IsValid || !_win32Wrapper.OpenProcessToken(processHandle.Handle, TokenAccessLevels.Query, out var token))
            {
                return null;
            }

            using var tokenHandle = new IntPtrWrapper(token, h => _win32Wrapper.CloseHandle(h));
            // The identity is disposed before the token handle, in reverse order of the usings.
            // The read callback must not keep the identity past its return.
            using var identity = new WindowsIdentity(tokenHandle.Handle);
            return read(identity);
        }
    }
}
