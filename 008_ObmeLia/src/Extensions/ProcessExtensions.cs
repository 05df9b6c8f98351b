/*
 * Extension methods that read the executable path and the owning user of a running process. On
 * Windows they use kernel32 calls and WMI. Elsewhere they read /proc and /etc/passwd. Both methods
 * return null instead of throwing when the information can't be obtained.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.Win32.SafeHandles;
using ObmeLia.Enums;
using System.Runtime.InteropServices;

namespace ObmeLia.Extensions
{
    internal static class ProcessExtensions
    {
        /// <summary>
        /// Returns a SafeProcessHandle, which reports IsInvalid when the process can't be opened.
        /// </summary>
        [DllImport("kernel32")]
        public static extern SafeProcessHandle OpenProcess(ProcessAccessFlags accessFlags, bool inheritHandle,
            int pid);

        /// <summary>
        /// The size argument is in and out: it goes in as the buffer capacity in characters and
        /// comes back as the length written.
        /// </summary>
        [DllImportAttribute("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool QueryFullProcessImageName(SafeProcessHandle handle,
            int dwFlags, StringBuilder imagePath, ref int size);

        public static string? GetMainModuleFileName(this Process process)
        {
            if (!OperatingSystem.IsWindows())
            {
                // The kernel links /proc/<pid>/exe to the file the process runs.
                return new FileInfo($"/proc/{process.Id}/exe").LinkTarget;
            }

            // A path longer than the buffer makes the query fail, and the method then returns
            // null.
            int capacity = 260;
            var builder = new StringBuilder(capacity);
            SafeProcessHandle? processHandle = OpenProcess(ProcessAccessFlags.QueryLimitedInformation, false,
                process.Id);

            try
            {
                if (processHandle.IsInvalid)
                {
                    return null;
                }

                // The builder's actual capacity is at least the requested amount, so the real
                // buffer size is passed to the API.
                capacity = builder.Capacity;

                if (QueryFullProcessImageName(processHandle, 0, builder, ref capacity))
                {
                    return builder.ToString();
                }

                return null;
            }
            finally
            {
                // Closes the handle on every path, including the early null returns.
                processHandle?.Dispose();
            }
        }

        /// <summary>
        /// The name of the user that runs the process (DOMAIN\user on Windows), or null when it
        /// can't be read.
        /// </summary>
        public static string? GetOwner(this Process process)
        {
            try
            {
                // WMI GetOwner fills owner[0] with the user and owner[1] with the domain. It
                // returns 0 on success, and only that case yields a name.
                if (OperatingSystem.IsWindows())
                {
                    using var searcher = new System.Management.ManagementObjectSearcher(
                        "SELECT * FROM Win32_Process WHERE ProcessId = " + process.Id);
                    foreach (System.Management.ManagementObject item in searcher.Get())
                    {
                        var owner = new object[2];
                        if (Convert.ToInt32(item.InvokeMethod("GetOwner", owner)) == 0)
                        {
                            return owner[1] + "\\" + owner[0];
                        }
                    }
                    return null;
                }

                // The real uid is the first number on the Uid line of /proc/<pid>/status.
                var uid = File.ReadLines($"/proc/{process.Id}/status")
                    .First(line => line.StartsWith("Uid:"))
                    .Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)[1];
                // The /etc/passwd fields are name:password:uid:..., so a uid match at index 2
                // returns the name at index 0, or null when no line matches.
                return File.ReadLines("/etc/passwd")
                    .Select(line => line.Split(':'))
                    .FirstOrDefault(fields => fields.Length > 2 && fields[2] == uid)?[0];
            }
            catch (Exception)
            {
                // An exited process, a missing /proc entry or a Uid line that isn't found all end
                // here as null.
                return null;
            }
        }
    }
}
