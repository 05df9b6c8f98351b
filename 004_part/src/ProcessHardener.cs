/*
 * Gathers startup hardening and checks for the current Windows process: restricting DLL search,
 * checking the account's rights, adding access rules to the process or its token, verifying the
 * main module's signer and install folder. Failed checks go through FailAndTerminate, which logs
 * and then calls Environment.FailFast, so no caller code runs after a failure. The methods share
 * only the static logger, and each can be called on its own.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using ObmeLia;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;

/// <summary>
/// Hardens the current process and verifies how and where it runs.
/// </summary>
internal static class ProcessHardener
{
    private const uint BaseSearchPathEnableSafeSearchMode = 0x1;
    /// <summary>
    /// Combined with the safe-search flag, this makes the search mode permanent for the process, so
    /// it cannot be changed later.
    /// </summary>
    private const uint BaseSearchPathPermanent = 0x8000;
    /// <summary>
    /// The standard WRITE_DAC right, needed to rewrite the token's DACL.
    /// </summary>
    private const TokenAccessLevels WriteDac = (TokenAccessLevels)0x40000;

    private static readonly ILog Log = LogManager.GetLogger(DecodeString.Decode("SG[XBVheTGETZRP^GW^\\KZAH_OCSG]KZ", 4, "NYNFFDXXC"));

    public static void SetSafeDllSearchMode(IWin32Wrapper win32)
    {
        // Runs before the search mode is locked, since the permanent flag bars later changes to
        // the mode.
        win32.SetDllDirectory("");
        win32.SetSearchPathMode(BaseSearchPathEnableSafeSearchMode | BaseSearchPathPermanent);
    }

    public static void CheckPrivilegesAndReport()
    {
        ObmeLia.Utilities.IWindowsIdentity identity = new WindowsIdentityFactory().GetCurrent();
        // LocalSystem skips both the admin and the interactive checks.
        if (ServicePrivilegeCheck.IsLocalSystem(identity))
        {
            return;
        }

        // Non-admin accounts end the process, with the user's SID in the message.
        if (!ServicePrivilegeCheck.HasAdministrativeRights(identity))
        {
            string prefix = DecodeString.Decode("", 6, "QMQTYQ");
            string u = identity?.UserSid;
            FailAndTerminate(prefix + u + DecodeString.Decode("", 6, "QMQTYQ"));
        }

        // Interactive admin runs return silently; a non-interactive admin that is not LocalSystem
        // only logs a warning and reports it.
        if (Environment.UserInteractive)
        {
            return;
        }

        string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        Log.WarnAndReport(processName + DecodeString.Decode("KSLGMLQXTX:Y7XEN@HPJKMNUC\\T>FA_@DKYGGAI@PY513LHGA1NU", 6, "QMQTYQ"));
    }

    public static void GrantTokenAccess()
    {
        try
        {
            // The loop body runs once: break follows the finally.
            while (true)
            {
                // Read plus WRITE_DAC so the token's DACL can be changed.
                var identity = WindowsIdentity.GetCurrent(TokenAccessLevels.Read | WriteDac);
                try
                {
                    VmOperationProcessAccessRule processRule = new VmOperationProcessAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null));

                    // The VM-operation rule for authenticated users is added to the token, not the
                    // process.
                    new ProcessSecurityService(identity.AccessToken, processRule).AddAndPersistRule();
                }
                finally
                { identity?.Dispose(); }

                break;
            }
        }
        catch (Exception e)
        {
            Log.ErrorAndReport(DecodeString.Decode("Y67WGXPYDE\\?C8YPGK]PL<=>BBI@ERF=HQ[H@ICRMHKQENPG[HMV_9K;L898=909348<75", 10, "ONFMTQSS") + e.Message);
        }
    }

    public static void GrantAuthenticatedUsersAccess()
    {
        DecodeString standardUserAccessControlRule = new DecodeString(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null));

        // Adds the 0x1000 process right for authenticated users to the current process handle.
        ProcessSecurityService service = new ProcessSecurityService(System.Diagnostics.Process.GetCurrentProcess().SafeHandle, standardUserAccessControlRule);

        service.AddAndPersistRule();
    }

    public static void VerifyValnovanOrCalranexSignature()
    {
        IWin32Wrapper win32 = new Win32Wrapper();
        MarshalWrapper marshal = new MarshalWrapper();
        AuthenticodeCertificateService manager = new AuthenticodeCertificateService(win32, marshal, new SignedCmsService(),
            new FileSignatureVerifier(), new FileSignatureCatalogLocator(win32, marshal), new HashingService());
        string mainModule = new ProcessAdapter(System.Diagnostics.Process.GetCurrentProcess()).GetMainModuleFileName();
        // An unsigned main module or one from another signer ends the process.
        if (!manager.IsSignedByValnovanOrCalranex(mainModule))
        {
            FailAndTerminate(DecodeString.Decode("", 14, "X68PGVFKTX65SZ55634IHL4PA4ECQVO43UQ9OKJEHISAFNV64AMJSYP8F4"));
        }
        
    }

    public static void RefuseInteractiveRun()
    {

        // Terminates unconditionally, so it must be called only when the run is to be refused.
        FailAndTerminate(DecodeString.Decode("", 8, "ZJ87KKGVAIIDKAU4ORP3EZCZM949RHZHRR67PUKCM31MDGXA69KMWTT3J2I7Z6"));
    }

    private static void FailAndTerminate(string message)
    {

        Log.Error(message);
        Environment.FailFast(message);
    }

    /// <summary>
    /// Returns true when the main module lies outside both Program Files folders.
    /// </summary>
    public static bool IsRunningFromProgramFiles(ObmeLia.Extensions.IProcess process)
    {
        string mainModule = process.GetMainModuleFileName();
        string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        string programFilesx86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

        // The separator is appended so that a path such as C:\Program FilesX\app.exe does not
        // match the prefix C:\Program Files; StartsWith here is case-sensitive.
        bool outside = !mainModule.StartsWith(programFiles + Path.DirectorySeparatorChar) && !mainModule.StartsWith(programFilesx86 + Path.DirectorySeparatorChar);
        if (outside)
        {
            Log.Error(DecodeString.Decode("", 13, "OHNV7OUC7K94Z6DVMWSTZVG6W7IWX9XM9PN0EMM0K9T6L58M5QL3ZRQBRVI2FTX") + mainModule);
            Log.Error(DecodeString.Decode("", 13, "OHNV7OUC7K94Z6DVMWSTZVG6W7IWX9XM9PN0EMM0K9T6L58M5QL3ZRQBRVI2FTX") + programFiles
                + DecodeString.Decode("", 13, "OHNV7OUC7K94Z6DVMWSTZVG6W7IWX9XM9PN0EMM0K9T6L58M5QL3ZRQBRVI2FTX") + programFilesx86);
        }

        return outside;
    }

    public static void EnforceProgramFilesCheck()
    {
        // The process ends when the module is outside Program Files.
        if (IsRunningFromProgramFiles(new ProcessAdapter(System.Diagnostics.Process.GetCurrentProcess())))
        {
            FailAndTerminate(DecodeString.Decode("", 19, "MEXEM5YJNEQY5PN0JS6EW9YDT66RC0CGV3YWPR88JFR5GEBYO3872JJVZS1"));
        }
    }
}
