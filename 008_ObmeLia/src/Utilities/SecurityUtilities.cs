using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Diagnostics;
using System.IO;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.Extensions;

namespace ObmeLia.Utilities
{
    public static class SecurityUtilities
    {
        private static readonly ILog logger = LogManager.GetLogger(nameof(SecurityUtilities));
        public static void EnforceSecureLoadLibraries(IWin32Wrapper win32Wrapper)
        {
            // Ref: https://docs.microsoft.com/en-us/windows/win32/dlls/dynamic-link-library-security
            // -First restrict dll search order to safe mode (by setting dll directory to nothing)
            win32Wrapper.SetDllDirectory("");
            // -Second set search path mode to look in custom order 
            //  -ref: https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-setsearchpathmode
            // -Set a custom search order to prevent dll hijacking: HKEY_LOCAL_MACHINE\System\CurrentControlSet\Control\Session Manager SafeDllSearchMode (https://learn.microsoft.com/en-us/windows/win32/dlls/dynamic-link-library-search-order)
            // Search order: % PROGRAMFILES% \<install folder><version>, system, system32, windows, CWD
            uint dwFlags = 0x0001 | 0x8000; // BASE_SEARCH_PATH_ENABLE_SAFE_SEARCHMODE | BASE_SEARCH_PATH_PERMANENT
            // 0x0001 | 0x8000 = 0x8001. The permanent flag means this mode cannot be changed again
            // for the rest of the process's life.
            win32Wrapper.SetSearchPathMode(dwFlags);
        }

        /// <summary>
        /// Returns true and logs both allowed roots when the main module is under neither Program
        /// Files folder. On 32-bit Windows both folders can be the same path.
        /// </summary>
        public static bool IsRunningFromUnsupportedLocation(IProcess process)
        {
            string filePath = process.GetMainModuleFileName();
            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            // A separator is appended after trimming so that only real subfolders match. For
            // example, "Program Files Extra\app.exe" does not count as being under "Program
            // Files".
            bool isSupportedLocation = filePath.StartsWith(programFiles.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar) || filePath.StartsWith(programFilesX86.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            if (!isSupportedLocation)
            {
                logger.Error($"Unsupported install location detected: {filePath}");
                logger.Error($"Must be in {programFiles} or {programFilesX86}");
            }
            return !isSupportedLocation;
        }

        public static void SetCurrentProcessDACLToAllowLimitedDetailQueries()
        {
            // Setting DACL to allow authed users to query limited information to access process exit codes for updates
            // As well as to access the base priority to see if the service is above normal.
            // ref: https://learn.microsoft.com/en-us/windows/win32/api/synchapi/nf-synchapi-waitforsingleobject
            // ref: https://learn.microsoft.com/en-us/windows/win32/procthread/process-security-and-access-rights
            var prAllowRightIdentityReference = new QueryLimitedInfoAllowedProcessAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null));
            ProcessSecurityService processSecurityService = new ProcessSecurityService(System.Diagnostics.Process.GetCurrentProcess().SafeHandle, prAllowRightIdentityReference);
            processSecurityService.AddAndPersistRule();
        }

        //Setup service stuff
        public static void EnsureServiceIsRunningFromProgramFiles()
        {
            // Outside both Program Files roots, the process is terminated rather than returning an
            // error to the caller.
            if (IsRunningFromUnsupportedLocation(new ProcessAdapter(Process.GetCurrentProcess())))
            {
                LogMessageAndExit("Error: running from unsupported install location");
            }
        }

        private static void LogMessageAndExit(string message)
        {
            logger.Error(message);
            // Logged first because FailFast ends the process at once and skips finally blocks and
            // finalizers.
            Environment.FailFast(message);
        }

        public static void EnsureServiceIsSignedByValnovanOrCalranex()
        {
            Win32Wrapper win32Wrapper = new Win32Wrapper();
            MarshalWrapper marshalWrapper = new MarshalWrapper();
            AuthenticodeCertificateService authenticodeCertificateService = new AuthenticodeCertificateService(win32Wrapper, marshalWrapper, new SignedCmsService(), new FileSignatureVerifier(), new FileSignatureCatalogLocator(win32Wrapper, marshalWrapper), new HashingService());
            string currentFilePath = new ProcessAdapter(Process.GetCurrentProcess()).GetMainModuleFileName();
            // A failed signature check terminates the process instead of throwing, so no caller
            // can catch it and carry on.
            if (!authenticodeCertificateService.IsSignedByValnovanOrCalranex(currentFilePath))
            {
                logger.Error("Error: service is not properly signed or has been tampered with");
                Environment.FailFast("Error: service is not properly signed or has been tampered with");
            }
        }
    }
}
