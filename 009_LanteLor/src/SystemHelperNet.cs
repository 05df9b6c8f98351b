/*
 * Startup guards and access changes for the running process. The checks end the process through
 * FailWithMessage, which logs and then calls Environment.FailFast. They fail when the executable
 * lies outside both Program Files folders, lacks an accepted Authenticode signature, or runs
 * without administrative rights, with LocalSystem exempt. The Grant methods add an Authenticated
 * Users rule to the process or to its token and persist it; only the token variant catches
 * failures, logging and reporting them instead of throwing.
 */
using ObmeLia;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;

static class SystemHelperNet
{
    private static readonly ILog log = LogManager.GetLogger(nameof(SystemHelperNet));

    // WRITE_DAC, needed to change the token's access control list
    private const TokenAccessLevels WriteDac = (TokenAccessLevels)0x40000;

    public static void DisableDllHijack(IWin32Wrapper win32Wrapper)
    {
        // An empty string removes the current directory from the DLL search order.
        win32Wrapper.SetDllDirectory("");
        // BASE_SEARCH_PATH_ENABLE_SAFE_SEARCHMODE | BASE_SEARCH_PATH_PERMANENT
        var flags = 0x8001u;
        win32Wrapper.SetSearchPathMode(flags);
    }

    public static bool IsImproperPath(IProcess process)
    {
        var processPath = process.GetMainModuleFileName();

        var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        var programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

        // The separator is appended so that a sibling folder whose name merely begins with a
        // Program Files path, such as "C:\Program FilesX", is not treated as inside it. The path
        // counts as improper only when it matches neither root.
        var improperPath =
            !processPath.StartsWith(programFiles + Path.DirectorySeparatorChar) &&
            !processPath.StartsWith(programFilesX86 + Path.DirectorySeparatorChar);

        if (improperPath)
        {
            log.Error(Program.SAFE_ERROR_MESSAGE + processPath);
            log.Error(Program.SAFE_ERROR_MESSAGE + programFiles + " " + programFilesX86);
        }

        return improperPath;
    }

    public static void GrantAccessToProcess()
    {
        var rule = new QueryLimitedInfoAllowedProcessAccessRule(
            new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null));

        var service = new ProcessSecurityService(
            Process.GetCurrentProcess().SafeHandle,
            rule);

        service.AddAndPersistRule();
    }

    public static void GrantAccessToToken()
    {
        try
        {
            // Write access to the token's access list comes from WriteDac; Read alone would not
            // allow the rule to be saved.
            using (var wi = WindowsIdentity.GetCurrent(TokenAccessLevels.Read | WriteDac))
            {
                var rule = new TokenQueryAllowedAccessRule(
                    new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null));

                var service = new ProcessSecurityService(wi.AccessToken, rule);
                service.AddAndPersistRule();
            }
        }
        catch (Exception e)
        {
            log.ErrorAndReport(Program.SAFE_ERROR_MESSAGE + e.Message);
        }
    }

    public static void EnsureValidProcess()
    {
        if (IsImproperPath(new ProcessAdapter(Process.GetCurrentProcess())))
        {
            FailWithMessage(Program.SAFE_ERROR_MESSAGE + " (SF2)");
        }
    }

    public static void EnsureProcessPrivileges()
    {
        var wi = new WindowsIdentityFactory().GetCurrent();

        // LocalSystem returns early and skips both the admin check and the non-interactive
        // warning.
        if (ServicePrivilegeCheck.IsLocalSystem(wi))
        {
            return;
        }

        if (!ServicePrivilegeCheck.HasAdministrativeRights(wi))
        {
            // If the factory returns null, the null-conditional makes the SID part of the message
            // empty.
            FailWithMessage(Program.SAFE_ERROR_MESSAGE + wi?.UserSid + " (IP3)");
        }

        // A non-interactive session only produces a warning, never a failure.
        if (!Environment.UserInteractive)
        {
            log.WarnAndReport(Process.GetCurrentProcess().ProcessName + Program.SAFE_ERROR_MESSAGE);
        }
    }

    public static void Fail()
    {
        FailWithMessage(Program.SAFE_ERROR_MESSAGE);
    }

    public static void EnsureSignature()
    {
        var win32 = new Win32Wrapper();
        var marshalWrapper = new MarshalWrapper();
        var service = new AuthenticodeCertificateService(
            win32,
            marshalWrapper,
            new SignedCmsService(),
            new FileSignatureVerifier(),
            new FileSignatureCatalogLocator(win32, marshalWrapper),
            new HashingService());

        var processPath = new ProcessAdapter(Process.GetCurrentProcess()).GetMainModuleFileName();

        // The file checked is the current process's main module, so a copied or altered executable
        // fails with the SI code.
        if (!service.IsSignedByValnovanOrCalranex(processPath))
        {
            FailWithMessage(Program.SAFE_ERROR_MESSAGE + " (SI)");
        }
    }

    private static void FailWithMessage(string message)
    {
        log.Error(message);
        // FailFast ends the process at once without running pending finally blocks, so the message
        // is logged first.
        Environment.FailFast(message);
    }
}
