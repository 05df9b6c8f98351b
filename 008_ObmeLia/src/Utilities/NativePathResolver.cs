using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Resolves final file paths and strips Windows extended-length path prefixes.
    /// </summary>
    internal static class NativePathResolver
    {
        /// <summary>
        /// Resolves a given file path to its final path without extended-length path prefixes.
        /// </summary>
        /// <param name="path">The relative or standard file path.</param>
        /// <returns>The native Windows path format.</returns>
        public static string Resolve(string path)
        {
            // Any exception from opening or querying the handle falls through to returning the
            // input path unchanged, so callers always get a non-null string when given one.
            try
            {
                // FILE_FLAG_BACKUP_SEMANTICS (0x02000000) allows us to open directories
                using (SafeFileHandle handle = CreateFile(path, 0, 7, IntPtr.Zero, 3, 0x02000000, IntPtr.Zero))
                {
                    if (!handle.IsInvalid)
                    {
                        var sb = new StringBuilder(512);
                        // A zero return means failure; a return larger than the buffer is the
                        // required size including the terminating null, and nothing is written.
                        uint result = GetFinalPathNameByHandle(handle, sb, (uint)sb.Capacity, 0);
                        
                        if (result == 0)
                        {
                            return path;
                        }

                        // A path longer than 512 characters is retried once with a buffer of
                        // exactly the reported size.
                        if (result > sb.Capacity)
                        {
                            sb = new StringBuilder((int)result);
                            result = GetFinalPathNameByHandle(handle, sb, (uint)sb.Capacity, 0);
                        }
                        
                        // If the retry also fails the method falls through and returns the
                        // original path.
                        if (result > 0)
                        {
                            return StripExtendedPrefix(sb.ToString());
                        }
                    }
                }
            }
            catch
            {
                // Fallback to the original path on any failure
            }

            return path;
        }

        private static string StripExtendedPrefix(string path)
        {
            // The UNC form must be tested first, since it also starts with the shorter prefix; for
            // example \\?\UNC\server\share becomes \\server\share.
            if (path.StartsWith(@"\\?\UNC\", StringComparison.Ordinal))
            {
                return @"\\" + path.Substring(@"\\?\UNC\".Length);
            }
            
            if (path.StartsWith(@"\\?\", StringComparison.Ordinal))
            {
                // For example \\?\C:\data becomes C:\data.
                return path.Substring(@"\\?\".Length);
            }

            return path;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess,
            uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition,
            uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetFinalPathNameByHandle(SafeFileHandle hFile,
            StringBuilder lpszFilePath, uint cchFilePath, uint dwFlags);
    }
}
