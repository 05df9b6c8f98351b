using System.Collections.Generic;
using ObmeLia.Extensions;

namespace ObmeLia.Utilities.Services
{
    public partial interface IProcessService
    {
        /// <summary>
        /// Identity and location of the running executable.
        /// </summary>
        string GetAssemblyName();

        string GetExecutableDirectory();

        /// <summary>
        /// Returns the executable file name (not the full path).
        /// </summary>
        /// <returns></returns>
        string? GetExecutableFileName();

        /// <summary>
        /// Gets the name of the currently active executable.
        /// </summary>
        /// <returns>Returns the FULL PATH of the currently running executable.</returns>
        string GetExecutablePath();

        /// <summary>
        /// Uses the WindowsIdentity `IsInRole` method to check whether the currently executing
        /// Process has admin privileges.
        /// </summary>
        /// <returns></returns>
        bool IsAdministrator();

        /// <summary>
        /// BCL check for determining if OS is 64-bit.
        /// </summary>
        /// <returns></returns>
        bool Is64BitProcess();

        /// <summary>
        /// Matches by process name, not by path or id.
        /// </summary>
        bool IsRunning(string processName);

        void TerminateProcess(string processName);

        void StartProcessViaControlPanel(string controlPanelProcess);
        
        void StartUriProcess(string uri);

        /// <summary>
        /// Check the OS process list and return <c>true</c> if a process with a matching process-id is found. Unlike <see cref="GetProcessById"/>,
        /// which has a pre-defined set of processes it attempts to return, this function supports arbitrary strings.
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        string? GetProcessNameFromPid(int pid);

        /// <summary>
        /// Nullable: a pid need not belong to any service.
        /// </summary>
        string? GetServiceNameFromPid(int pid);

        string GetFileVersionFromProcess(IProcess process);

        /// <summary>
        /// Returns nothing, so success has to be confirmed some other way.
        /// </summary>
        void RunCommandWithAdminElevation(string command, string arguments = "");

        /// <summary>
        /// With throwOnError false, output is returned even when the command fails. Set it to true
        /// to get exceptions instead.
        /// </summary>
        string RunCommandGetOutput(string command, string arguments = "", bool throwOnError = false);

        /// <summary>
        /// Same as RunCommandGetOutput, adding the given environment variables for the child
        /// process. Null adds none.
        /// </summary>
        string RunCommandGetOutputWithEnvironment(string command, string arguments = "", bool throwOnError = false, Dictionary<string, string> environmentVariables = null);

        /// <summary>
        /// Use this when only the outcome matters. Exit code 0 conventionally means success.
        /// </summary>
        int RunCommandGetExitCode(string command, string arguments = "");

        void OpenWebpageUsingUrl(string url);

        /// <summary>
        /// Determines a process name from a local server port that the process listens on.
        /// </summary>
        /// <param name="portNumber"></param>
        /// <returns></returns>
        string GetProcessUsingPort(int portNumber);

        /// <summary>
        /// Gets the file path of an executed process, checks if the file exists, and if not, creates the
        /// file before returning.
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>*
        /// <exception cref="System.ComponentModel.Win32Exception"></exception>
        string GetFilePathFromProcess(IProcess process);

        /// <summary>
        /// Gets the file path of an executed process.
        /// </summary>
        /// <param name="processId"></param>
        /// <returns></returns>
        /// <exception cref="System.ComponentModel.Win32Exception">Can be caused by <see cref="System.InvalidOperationException"/>, <see cref="System.ArgumentException"/>, if the process was previously closed, or
        /// <see cref="System.EntryPointNotFoundException"/> if it runs with a higher privilege level/permission.</exception>
        /// <see cref="System.ComponentModel.Win32Exception"></see>
        string GetFilePathFromProcessId(int processId);

        /// <summary>
        /// Nullable: no process may be running under that id.
        /// </summary>
        IProcess? GetProcessById(int processId);

        /// <summary>
        /// Checks the process list, and if a process that owns a socket with the inode is found,
        ///  then return the process id.
        /// </summary>
        /// <param name="inode"></param>
        /// <param name="filesystemService"></param>
        /// <returns>On *nix systems, text from output for command `ps -A -ww | grep #####` with spaces removed.</returns>
        int? GetProcessIdFromSocketInode(ulong inode, IFilesystemService filesystemService = null);
    }
}
