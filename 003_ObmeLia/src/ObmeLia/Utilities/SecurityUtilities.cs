using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using ElveMex.SecurityWrappers;
using ObmeLia;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Security Utilities used by device health and services.
    /// </summary>
    public static class SecurityUtilities
    {
        /// <summary>
        /// Logger name is the class name, so entries from these checks group under
        /// SecurityUtilities.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(nameof(SecurityUtilities));

        // READ_CONTROL and WRITE_DAC, which TokenAccessLevels doesn't name.
        private const TokenAccessLevels ReadControl = (TokenAccessLevels)0x20000;
        private const TokenAccessLevels WriteDac = (TokenAccessLevels)0x40000;

        /// <summary>
        /// Ensure that we, as a service, only load system libraries from the trusted system directory.
        /// </summary>
        /// <param name="win32Wrapper"></param>
        public static void EnforceSecureLoadLibraries(IWin32Wrapper win32Wrapper)
        {
            // We do not want to load any libraries from our current directory which helps to prevent
            // DLL hijacking as we are trying to mitigate.
            win32Wrapper.SetDllDirectory("");

            // Now we want to enable the safe search mode permanently for this process.
            const uint systemDirectoryFlag = 0x8001u;

            // 0x8001 is passed as one flag word; applying it permanently means later calls cannot
            // relax the search order for this process.
            win32Wrapper.SetSearchPathMode(systemDirectoryFlag);
        }

        /// <summary>
        /// Helper method to determine if we are running installed under Program Files or the Program Files (x86).
        /// </summary>
        /// <returns>True if running from an unsupported location, false otherwise.</returns>
        public static bool IsRunningFromUnsupportedLocation(IProcess process)
        {
            // The main module path is what gets compared, so a copy of the executable elsewhere is
            // rejected even if its libraries live under Program Files.
            var location = process.GetMainModuleFileName();

            var programFilesLocation = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            var programFilesX8664Location = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

            // Plain ordinal-culture StartsWith with a directory separator appended: comparison is
            // case-sensitive, so a path differing only in letter case counts as unsupported.
            var unsupportedLocation = !location.StartsWith(programFilesLocation + Path.DirectorySeparatorChar) && !location.StartsWith(programFilesX8664Location + Path.DirectorySeparatorChar);

            // Both folders are logged so the rejected path can be compared against what this
            // machine reports.
            if (unsupportedLocation)
            {
                logger.Error($"Unsupported install location detected: {location}");
                logger.Error($"Must be in {programFilesLocation} or {programFilesX8664Location}");
            }

            return unsupportedLocation;
        }

        /// <summary>
        /// This helper method sets the process DACL to allow others to query limited information about current process.
        /// Namely process existance and path information by query authenticated users for PROCESS_QUERY_LIMITED_INFORMATION.
        /// </summary>
        public static void SetCurrentProcessDACLToAllowLimitedDetailQueries()
        {
            // Only query-limited access is granted, and only to authenticated users; other rights
            // on the process are unchanged.
            var rule = new QueryLimitedInfoAllowedProcessAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null));

            // Set the DACL so that others can query limited state of this current process
            new ProcessSecurityService(Process.GetCurrentProcess().SafeHandle, rule).AddAndPersistRule();
        }

        /// <summary>
        /// This helper method sets the service's token DACL to allow others to query limited information about current service run state.
        /// Authenticated users by default do not have the TOKEN_QUERY which is required for querying for a user's UserSid without
        /// the TOKEN_QUERY_SOURCE access mandated by querying a Token for its User which can then be assessed to a named process for matching
        /// to a user SecurityIdentifier.
        /// </summary>
        public static void SetCurrentTokenDACLToAllowIdentityQueries()
        {
            // Failure here is reported but not fatal, so startup continues without the token rule.
            try
            {
                // ReadControl and WriteDac are needed to read and rewrite the token's DACL; Query
                // alone would not allow persisting the rule.
                using (var identity = WindowsIdentity.GetCurrent(TokenAccessLevels.Query | ReadControl | WriteDac))
                {
                    var rule = new TokenQueryAllowedAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null));

                    // Set the DACL so that others can query this service's identity
                    new ProcessSecurityService(identity.AccessToken, rule).AddAndPersistRule();
                }
            }
            catch (Exception x)
            {
                logger.ErrorAndReport($"Error: unable to allow local users to query this service's token: {x.Message}");
            }
        }

        /// <summary>
        /// OpenSSF (Scorecard C-10) recommended mitigation that stops the service if it is not running from
        /// within Program Files.
        /// </summary>
        public static void EnsureServiceIsRunningFromProgramFiles()
        {
            // Checks the current process rather than an injected one, so this always inspects the
            // running executable.
            if (IsRunningFromUnsupportedLocation(new ProcessAdapter(Process.GetCurrentProcess())))
            {
                LogMessageAndExit("Error: running from unsupported install location");
            }
        }

        /// <summary>
        /// OpenSSF (Scorecard C-10) recommended mitigation that stops the service if it is neither running
        /// as the `LocalSystem` account nor with administrator rights.
        /// </summary>
        public static void EnsureServiceIsRunningWithAdminRights()
        {
            IWindowsIdentity currentIdentity = new WindowsIdentityFactory().GetCurrent();

            // LocalSystem passes immediately without the admin check or the warning below.
            if (ServicePrivilegeCheck.IsLocalSystem(currentIdentity))
            {
                return;
            }
            // FailFast inside LogMessageAndExit ends the process, so the warning below only runs
            // for admin accounts.
            if (!ServicePrivilegeCheck.HasAdministrativeRights(currentIdentity))
            {
                LogMessageAndExit($"Error: service must run with administrative rights (currently running as {currentIdentity?.UserSid})");
            }
            
            // The warning is skipped in an interactive session.
            if (!Environment.UserInteractive)
            {
                var currentProcess = Process.GetCurrentProcess();
                var processName = currentProcess.ProcessName;
                logger.WarnAndReport($"{processName} is running with admin rights under an account other than LocalSystem");
            }
        }

        /// <summary>
        /// Stops the process when it is started outside of the service control manager (SCM).
        /// </summary>
        public static void OnlyAllowCliInDebug()
        {
            // Always terminates; callers reaching this never return to start the service.
            LogMessageAndExit("Error: services must be started by the Service Control Manager");
        }

        /// <summary>
        /// Logs an error if we are not signed properly with either Calranex or Valnovan certificate.
        /// </summary>
        public static void EnsureServiceIsSignedByValnovanOrCalranex()
        {
            var win32Wrapper = new Win32Wrapper();
            var marshalWrapper = new MarshalWrapper();

            var certificateService = new AuthenticodeCertificateService(win32Wrapper, marshalWrapper, new SignedCmsService(), new FileSignatureVerifier(), new FileSignatureCatalogLocator(win32Wrapper, marshalWrapper), new HashingService());

            var fileLocation = new ProcessAdapter(Process.GetCurrentProcess()).GetMainModuleFileName();

            // A signature failure is only logged; startup continues.
            if (!certificateService.IsSignedByValnovanOrCalranex(fileLocation))
            {
                logger.Error($"Error: service is not properly signed or has been tampered with");
            }
        }

        /// <summary>
        /// Logs first because FailFast ends the process without running finally blocks or flushing
        /// further work.
        /// </summary>
        private static void LogMessageAndExit(string message)
        {
            logger.Error(message);
            Environment.FailFast(message);
        }
    }
}
