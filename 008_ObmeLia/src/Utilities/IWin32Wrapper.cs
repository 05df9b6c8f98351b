using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// A wrapper for interop calls into Windows32 API.
    /// </summary>
    public interface IWin32Wrapper
    {
        /// <summary>
        /// Call twice. The first call with small buffers fails with ERROR_INSUFFICIENT_BUFFER and
        /// sets sidLen and domainNameLen. Retry with buffers of those sizes.
        /// </summary>
        bool LookupAccountName(string systemName, string accountName, byte[] sid, ref int sidLen,
            StringBuilder domainName, ref int domainNameLen, out SidNameUse peUse);

        /// <summary>
        /// The string pointer returned in ptrSid must be released with LocalFree.
        /// </summary>
        bool ConvertSidToStringSid([MarshalAs(UnmanagedType.LPArray)] byte[] pSID, out IntPtr ptrSid);

        IntPtr LocalFree(IntPtr hMem);

        bool CryptQueryObject(
            int dwObjectType,
            IntPtr pvObject,
            int dwExpectedContentTypeFlags,
            int dwExpectedFormatTypeFlags,
            int dwFlags,
            out int pdwMsgAndCertEncodingType,
            out int pdwContentType,
            out int pdwFormatType,
            ref IntPtr phCertStore,
            ref IntPtr phMsg,
            ref IntPtr ppvContext);

        bool CryptMsgGetParam(
            IntPtr hCryptMsg,
            int dwParamType,
            int dwIndex,
            [Out, In] byte[] vData,
            ref int pcbData);

        /// <summary>
        /// The uint result is 0 on success. The buffer returned must be released with
        /// NetApiBufferFree.
        /// </summary>
        uint NetUserModalsGet(string server, int level, out IntPtr BufPtr);

        /// <summary>
        /// Same rule: free bufPtr with NetApiBufferFree even after reading only part of it.
        /// </summary>
        uint NetUserGetInfo(string server, string userName, int level, out IntPtr bufPtr);

        int NetApiBufferFree(IntPtr Buffer);

        /// <summary>
        /// Sets a directory's path, adding it to the search path.
        /// </summary>
        /// <param name="lpPathName"></param>
        /// <returns></returns>
        bool SetDllDirectory(string lpPathName);

        bool SetSearchPathMode(uint flags);

        /// <summary>
        /// Identifies the process on the other end of a named pipe from the pipe handle.
        /// </summary>
        bool GetNamedPipeClientProcessId(IntPtr Pipe, out long ClientProcessId);

        bool GetNamedPipeServerProcessId(IntPtr Pipe, out long ServerProcessId);

        /// <summary>
        /// The terminal services session the pipe server runs in; services run in session 0.
        /// </summary>
        bool GetNamedPipeServerSessionId(IntPtr Pipe, out uint ServerSessionId);

        /// <summary>
        /// The returned token handle must be closed with CloseHandle.
        /// </summary>
        bool OpenProcessToken(
            IntPtr processHandle,
            TokenAccessLevels desiredAccess,
            out IntPtr tokenHandle);

        bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Returns zero on failure. The handle must be closed with CloseHandle.
        /// </summary>
        IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        /// <summary>
        /// Returns an NTSTATUS, where 0 means success.
        /// </summary>
        int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);

        /// <summary>
        /// Returns a Win32 error code: 0 on success, APPMODEL_ERROR_NO_PACKAGE for an unpackaged
        /// process, ERROR_INSUFFICIENT_BUFFER with packageFamilyNameLength set to the needed size.
        /// </summary>
        int GetPackageFamilyName(IntPtr hProcess, ref uint packageFamilyNameLength, StringBuilder packageFamilyName);

        /// <summary>
        /// Handles from OpenSCManagerW and OpenService close here, not with CloseHandle.
        /// </summary>
        bool CloseServiceHandle(IntPtr hSCObject);

        bool GetIsHypervisorPresent();

        /// <summary>
        /// The context must be released with CryptCATAdminReleaseContext.
        /// </summary>
        bool CryptCATAdminAcquireContext2(ref IntPtr phCatAdmin, IntPtr pgSubsystem, string pwszHashAlgorithm, ref CERT_STRONG_SIGN_PARA pStrongHashPolicy, uint dwFlags);

        /// <summary>
        /// This function does NOT release the catalog. There must be additional calls to CryptCATAdminReleaseCatalogContext.
        /// </summary>
        /// <param name="hCatAdmin"></param>
        /// <param name="hFile"></param>
        /// <param name="pcbHash"></param>
        /// <param name="pbHash"></param>
        /// <param name="dwFlags"></param>
        /// <returns></returns>
        bool CryptCATAdminCalcHashFromFileHandle2(IntPtr hCatAdmin, IntPtr hFile, ref uint pcbHash, IntPtr pbHash, uint dwFlags);

        bool CryptCATAdminReleaseContext(IntPtr hCatAdmin, uint dwFlags);

        /// <summary>
        /// Start with phPrevCatInfo set to zero; each call continues after the previous catalog. A
        /// zero return ends the enumeration.
        /// </summary>
        IntPtr CryptCATAdminEnumCatalogFromHash(IntPtr hCatAdmin, IntPtr pbHash, uint cbHash, uint dwFlags, ref IntPtr phPrevCatInfo);

        bool CryptCATAdminReleaseCatalogContext(IntPtr hCatAdmin, IntPtr hCatInfo, uint dwFlags);

        bool CryptCATCatalogInfoFromContext(IntPtr hCatInfo, ref CATALOG_INFO pCatInfo, uint dwFlags);

        /// <summary>
        /// Returns an NTSTATUS, where 0 means success.
        /// </summary>
        int RtlGetVersion(ref OSVERSIONINFOEXW versionInfo);

        /// <summary>
        /// Returns the number of characters copied. If uSize is too small it returns the required
        /// size instead, and 0 on failure.
        /// </summary>
        uint GetWindowsDirectory(StringBuilder lpBuffer, uint uSize);

        // ADVAPI32 methods
        IntPtr OpenSCManagerW(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess);
        IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);
        /// <summary>
        /// Call first with a zero-length buffer to learn pcbBytesNeeded, then allocate that much
        /// and call again.
        /// </summary>
        bool QueryServiceStatusEx(IntPtr hService, int infoLevel, IntPtr lpBuffer, int cbBufSize, out int pcbBytesNeeded);
        bool QueryServiceConfig(IntPtr hService, IntPtr lpServiceConfig, int cbBufSize, out int pcbBytesNeeded);

        /// <summary>
        /// The token returned in phToken must be closed with CloseHandle.
        /// </summary>
        bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        bool CryptMsgClose(IntPtr hCryptMsg);

        bool CertCloseStore(IntPtr hCertStore, uint dwFlags);

        /// <summary>
        /// Returns 0 on failure. The buffer must be released with WTSFreeMemory.
        /// </summary>
        int WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        void WTSFreeMemory(IntPtr pMemory);

        // USER32 methods
        IntPtr GetForegroundWindow();
        uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
        uint GetCurrentThreadId();
        bool AttachThreadInput(uint idAttach, uint idAttachTo, bool bAttach);
        bool SetForegroundWindow(IntPtr hWnd);
    }
    #pragma warning disable CA1720
    /// <summary>
    /// Values match the wProductType byte of OSVERSIONINFOEXW.
    /// </summary>
    public enum ProductType : byte
    {
        Workstation = 1,
        DomainController = 2,
        Server = 3
    }

    /// <summary>
    /// Used for OpenService* methods, which are used for the Firewall bit for Defender Virtual Agents
    /// </summary>
    public static class ScManagerAccessRights
    {
        //https://docs.microsoft.com/en-us/windows/win32/services/service-security-and-access-rights
        //Note, technically speaking, these are service access rights, borrowed here
        public const uint SERVICE_QUERY_CONFIG = 0x00000001;
        public const uint SERVICE_QUERY_STATUS = 0x0004;
    }

    /// <summary>
    /// Flags from wSuiteMask. Several can be set at once, so test them with bitwise AND.
    /// </summary>
    [Flags]
    public enum SuiteMask : ushort
    {
        VER_SUITE_BACKOFFICE = 0x00000004,
        VER_SUITE_BLADE = 0x00000400,
        VER_SUITE_COMPUTE_SERVER = 0x00004000,
        VER_SUITE_DATACENTER = 0x00000080,
        VER_SUITE_ENTERPRISE = 0x00000002,
        VER_SUITE_EMBEDDEDNT = 0x00000040,
        VER_SUITE_PERSONAL = 0x00000200,
        VER_SUITE_SINGLEUSERTS = 0x00000100,
        VER_SUITE_SMALLBUSINESS = 0x00000001,
        VER_SUITE_SMALLBUSINESS_RESTRICTED = 0x00000020,
        VER_SUITE_STORAGE_SERVER = 0x00002000,
        VER_SUITE_TERMINAL = 0x00000010,
        VER_SUITE_WH_SERVER = 0x00008000
    }
    #pragma warning restore CA1720

    /// <summary>
    /// Flags for SetSearchPathMode. PERMANENT locks the chosen mode for the rest of the process.
    /// </summary>
    public enum SearchPath : int
    {
        BASE_SEARCH_PATH_ENABLE_SAFE_SEARCHMODE = 0x000001,
        BASE_SEARCH_PATH_DISABLE_SAFE_SEARCHMODE = 0x010000,
        BASE_SEARCH_PATH_PERMANENT = 0x8000
    }

    public static class Win32Errors
    {
        /// <summary>
        /// Signals that a retry with a larger buffer is needed.
        /// </summary>
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
    }
}
