namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// The Windows process queries. Each gives null when the process has exited or cannot be
    /// opened.
    /// </summary>
    public partial interface IProcessService
    {
        DateTime? GetProcessStartTime(int processId);

        int? GetParentProcessId(int processId);

        string GetProcessUserSid(int processId);

        /// <summary>
        /// Null for a process that is not part of a packaged (MSIX) app.
        /// </summary>
        string GetPackageFamilyNameFromProcessId(int processId);

        IWindowsIdentity GetProcessTokenIdentity(int processId);
    }
}
