using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Forwards each IWin32Wrapper member to its Windows API function.
    /// </summary>
    public class Win32Wrapper : IWin32Wrapper
    {
        /// <summary>
        /// This uses the two-call pattern. If a buffer is too small, it returns false and sets
        /// sidLen and domainNameLen to the required sizes.
        /// </summary>
        public bool LookupAccountName(string systemName, string accountName, byte[] sid, ref int sidLen,
            StringBuilder domainName, ref int domainNameLen, out SidNameUse peUse)
            => NativeMethods.LookupAccountName(systemName, accountName, sid, ref sidLen, domainName, ref domainNameLen, out peUse);

        /// <summary>
        /// Windows allocates the string at ptrSid, and it must be released with LocalFree.
        /// </summary>
        public bool ConvertSidToStringSid(byte[] pSID, out IntPtr ptrSid) => NativeMethods.ConvertSidToStringSid(pSID, out ptrSid);

        public IntPtr LocalFree(IntPtr hMem) => NativeMethods.LocalFree(hMem);

        /// <summary>
        /// The caller must close any store, message or context handles returned here, with
        /// CertCloseStore or CryptMsgClose.
        /// </summary>
        public bool CryptQueryObject(int dwObjectType, IntPtr pvObject, int dwExpectedContentTypeFlags, int dwExpectedFormatTypeFlags,
            int dwFlags, out int pdwMsgAndCertEncodingType, out int pdwContentType, out int pdwFormatType,
            ref IntPtr phCertStore, ref IntPtr phMsg, ref IntPtr ppvContext)
            => NativeMethods.CryptQueryObject(dwObjectType, pvObject, dwExpectedContentTypeFlags, dwExpectedFormatTypeFlags, dwFlags,
                out pdwMsgAndCertEncodingType, out pdwContentType, out pdwFormatType, ref phCertStore, ref phMsg, ref ppvContext);

        /// <summary>
        /// Pass a null vData to get the required size in pcbData, then call again with a buffer of
        /// that size.
        /// </summary>
        public bool CryptMsgGetParam(IntPtr hCryptMsg, int dwParamType, int dwIndex, byte[] vData, ref int pcbData)
            => NativeMethods.CryptMsgGetParam(hCryptMsg, dwParamType, dwIndex, vData, ref pcbData);

        public bool CryptMsgClose(IntPtr hCryptMsg) => NativeMethods.CryptMsgClose(hCryptMsg);

        public bool CertCloseStore(IntPtr hCertStore, uint dwFlags) => NativeMethods.CertCloseStore(hCertStore, dwFlags);

        /// <summary>
        /// Returns a NET_API_STATUS, where 0 is success. The buffer must be freed with
        /// NetApiBufferFree.
        /// </summary>
        public uint NetUserModalsGet(string server, int level, out IntPtr BufPtr) => NativeMethods.NetUserModalsGet(server, level, out BufPtr);

        /// <summary>
        /// Same status and buffer rules as NetUserModalsGet.
        /// </summary>
        public uint NetUserGetInfo(string server, string userName, int level, out IntPtr bufPtr) => NativeMethods.NetUserGetInfo(server, userName, level, out bufPtr);

        public int NetApiBufferFree(IntPtr Buffer) => NativeMethods.NetApiBufferFree(Buffer);

        /// <summary>
        /// Changes the DLL search path for the whole process, not only for this caller.
        /// </summary>
        public bool SetDllDirectory(string lpPathName) => NativeMethods.SetDllDirectory(lpPathName);

        /// <summary>
        /// The setting applies to the whole process.
        /// </summary>
        public bool SetSearchPathMode(uint flags) => NativeMethods.SetSearchPathMode(flags);

        /// <summary>
        /// Widens the uint id to long, so the value is exact and never negative.
        /// </summary>
        public bool GetNamedPipeClientProcessId(IntPtr Pipe, out long ClientProcessId)
        {
            var result = NativeMethods.GetNamedPipeClientProcessId(Pipe, out uint processId);
            ClientProcessId = processId;
            return result;
        }

        public bool GetNamedPipeServerProcessId(IntPtr Pipe, out long ServerProcessId)
        {
            var result = NativeMethods.GetNamedPipeServerProcessId(Pipe, out uint processId);
            ServerProcessId = processId;
            return result;
        }

        public bool GetNamedPipeServerSessionId(IntPtr Pipe, out uint ServerSessionId) => NativeMethods.GetNamedPipeServerSessionId(Pipe, out ServerSessionId);

        /// <summary>
        /// The caller closes tokenHandle with CloseHandle.
        /// </summary>
        public bool OpenProcessToken(IntPtr processHandle, TokenAccessLevels desiredAccess, out IntPtr tokenHandle)
            => NativeMethods.OpenProcessToken(processHandle, desiredAccess, out tokenHandle);

        public bool CloseHandle(IntPtr hObject) => NativeMethods.CloseHandle(hObject);

        /// <summary>
        /// Returns IntPtr.Zero on failure. A valid handle must be closed with CloseHandle.
        /// </summary>
        public IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId) => NativeMethods.OpenProcess(dwDesiredAccess, bInheritHandle, dwProcessId);

        /// <summary>
        /// Returns an NTSTATUS, where 0 is success. processInformationLength must equal the
        /// marshalled size of PROCESS_BASIC_INFORMATION.
        /// </summary>
        public int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength)
            => NativeMethods.NtQueryInformationProcess(processHandle, processInformationClass, ref processInformation, processInformationLength, out returnLength);

        /// <summary>
        /// Returns a Win32 error code directly rather than setting the last error.
        /// ERROR_INSUFFICIENT_BUFFER (122) puts the required length, in characters, into
        /// packageFamilyNameLength.
        /// </summary>
        public int GetPackageFamilyName(IntPtr hProcess, ref uint packageFamilyNameLength, StringBuilder packageFamilyName)
            => NativeMethods.GetPackageFamilyName(hProcess, ref packageFamilyNameLength, packageFamilyName);

        public bool CloseServiceHandle(IntPtr hSCObject) => NativeMethods.CloseServiceHandle(hSCObject);

        /// <summary>
        /// On processors without X86Base, such as ARM64, this always returns false.
        /// </summary>
        public bool GetIsHypervisorPresent()
        {
            // CPUID leaf 1, ECX bit 31 is set by a hypervisor for its guests.
            return System.Runtime.Intrinsics.X86.X86Base.IsSupported
                && (System.Runtime.Intrinsics.X86.X86Base.CpuId(1, 0).Ecx & (1 << 31)) != 0;
        }

        /// <summary>
        /// A context acquired here is released with CryptCATAdminReleaseContext.
        /// </summary>
        public bool CryptCATAdminAcquireContext2(ref IntPtr phCatAdmin, IntPtr pgSubsystem, string pwszHashAlgorithm, ref CERT_STRONG_SIGN_PARA pStrongHashPolicy, uint dwFlags)
            => NativeMethods.CryptCATAdminAcquireContext2(ref phCatAdmin, pgSubsystem, pwszHashAlgorithm, ref pStrongHashPolicy, dwFlags);

        /// <summary>
        /// Pass IntPtr.Zero as pbHash to get the required hash size in pcbHash, then call again
        /// with a buffer.
        /// </summary>
        public bool CryptCATAdminCalcHashFromFileHandle2(IntPtr hCatAdmin, IntPtr hFile, ref uint pcbHash, IntPtr pbHash, uint dwFlags)
            => NativeMethods.CryptCATAdminCalcHashFromFileHandle2(hCatAdmin, hFile, ref pcbHash, pbHash, dwFlags);

        public bool CryptCATAdminReleaseContext(IntPtr hCatAdmin, uint dwFlags) => NativeMethods.CryptCATAdminReleaseContext(hCatAdmin, dwFlags);

        /// <summary>
        /// Returns IntPtr.Zero when no catalog matches. phPrevCatInfo starts as zero, and each
        /// returned context is released with CryptCATAdminReleaseCatalogContext.
        /// </summary>
        public IntPtr CryptCATAdminEnumCatalogFromHash(IntPtr hCatAdmin, IntPtr pbHash, uint cbHash, uint dwFlags, ref IntPtr phPrevCatInfo)
            => NativeMethods.CryptCATAdminEnumCatalogFromHash(hCatAdmin, pbHash, cbHash, dwFlags, ref phPrevCatInfo);

        public bool CryptCATAdminReleaseCatalogContext(IntPtr hCatAdmin, IntPtr hCatInfo, uint dwFlags)
            => NativeMethods.CryptCATAdminReleaseCatalogContext(hCatAdmin, hCatInfo, dwFlags);

        /// <summary>
        /// The cbStruct field of pCatInfo must be set to the structure size before the call.
        /// </summary>
        public bool CryptCATCatalogInfoFromContext(IntPtr hCatInfo, ref CATALOG_INFO pCatInfo, uint dwFlags)
            => NativeMethods.CryptCATCatalogInfoFromContext(hCatInfo, ref pCatInfo, dwFlags);

        /// <summary>
        /// Returns an NTSTATUS. The dwOSVersionInfoSize field must be set before the call. Unlike
        /// GetVersionEx, the result does not depend on the application manifest.
        /// </summary>
        public int RtlGetVersion(ref OSVERSIONINFOEXW versionInfo) => NativeMethods.RtlGetVersion(ref versionInfo);

        /// <summary>
        /// Returns the number of characters copied, not counting the terminator. If uSize is too
        /// small, it returns the required size instead, and it returns 0 on failure.
        /// </summary>
        public uint GetWindowsDirectory(StringBuilder lpBuffer, uint uSize) => NativeMethods.GetWindowsDirectory(lpBuffer, uSize);

        /// <summary>
        /// Returns IntPtr.Zero on failure. The handle is closed with CloseServiceHandle.
        /// </summary>
        public IntPtr OpenSCManagerW(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess)
            => NativeMethods.OpenSCManagerW(lpMachineName, lpDatabaseName, dwDesiredAccess);

        public IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess) => NativeMethods.OpenService(hSCManager, lpServiceName, dwDesiredAccess);

        /// <summary>
        /// If the buffer is too small, it returns false and pcbBytesNeeded holds the required size.
        /// </summary>
        public bool QueryServiceStatusEx(IntPtr hService, int infoLevel, IntPtr lpBuffer, int cbBufSize, out int pcbBytesNeeded)
            => NativeMethods.QueryServiceStatusEx(hService, infoLevel, lpBuffer, cbBufSize, out pcbBytesNeeded);

        /// <summary>
        /// Same sizing rule as QueryServiceStatusEx. The strings in the structure are UTF-16,
        /// because the W entry point is bound.
        /// </summary>
        public bool QueryServiceConfig(IntPtr hService, IntPtr lpServiceConfig, int cbBufSize, out int pcbBytesNeeded)
            => NativeMethods.QueryServiceConfig(hService, lpServiceConfig, cbBufSize, out pcbBytesNeeded);

        /// <summary>
        /// The token from phToken must be closed with CloseHandle.
        /// </summary>
        public bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken)
            => NativeMethods.LogonUser(lpszUsername, lpszDomain, lpszPassword, dwLogonType, dwLogonProvider, out phToken);

        /// <summary>
        /// A nonzero result means success. ppBuffer must be freed with WTSFreeMemory.
        /// </summary>
        public int WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned)
            => NativeMethods.WTSQuerySessionInformation(hServer, sessionId, wtsInfoClass, out ppBuffer, out pBytesReturned);

        public void WTSFreeMemory(IntPtr pMemory) => NativeMethods.WTSFreeMemory(pMemory);

        public IntPtr GetForegroundWindow() => NativeMethods.GetForegroundWindow();

        /// <summary>
        /// Returns the thread id, or 0 on failure. The process id comes back through lpdwProcessId.
        /// </summary>
        public uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId) => NativeMethods.GetWindowThreadProcessId(hWnd, out lpdwProcessId);

        public uint GetCurrentThreadId() => NativeMethods.GetCurrentThreadId();

        /// <summary>
        /// The input states of the two threads stay joined until this is called again with bAttach
        /// set to false.
        /// </summary>
        public bool AttachThreadInput(uint idAttach, uint idAttachTo, bool bAttach) => NativeMethods.AttachThreadInput(idAttach, idAttachTo, bAttach);

        public bool SetForegroundWindow(IntPtr hWnd) => NativeMethods.SetForegroundWindow(hWnd);

        /// <summary>
        /// Where SetLastError is true, Marshal.GetLastWin32Error is valid right after the call. The
        /// other entries leave it unreliable.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool LookupAccountName(string lpSystemName, string lpAccountName, byte[] Sid, ref int cbSid,
                StringBuilder ReferencedDomainName, ref int cchReferencedDomainName, out SidNameUse peUse);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool ConvertSidToStringSid([MarshalAs(UnmanagedType.LPArray)] byte[] pSID, out IntPtr ptrSid);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern IntPtr LocalFree(IntPtr hMem);

            [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool CryptQueryObject(int dwObjectType, IntPtr pvObject, int dwExpectedContentTypeFlags,
                int dwExpectedFormatTypeFlags, int dwFlags, out int pdwMsgAndCertEncodingType, out int pdwContentType,
                out int pdwFormatType, ref IntPtr phCertStore, ref IntPtr phMsg, ref IntPtr ppvContext);

            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern bool CryptMsgGetParam(IntPtr hCryptMsg, int dwParamType, int dwIndex, [In, Out] byte[] pvData, ref int pcbData);

            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern bool CryptMsgClose(IntPtr hCryptMsg);

            [DllImport("crypt32.dll", SetLastError = true)]
            public static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);

            [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
            public static extern uint NetUserModalsGet(string servername, int level, out IntPtr bufptr);

            [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
            public static extern uint NetUserGetInfo(string servername, string username, int level, out IntPtr bufptr);

            [DllImport("netapi32.dll")]
            public static extern int NetApiBufferFree(IntPtr Buffer);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool SetDllDirectory(string lpPathName);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool SetSearchPathMode(uint Flags);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool GetNamedPipeClientProcessId(IntPtr Pipe, out uint ClientProcessId);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool GetNamedPipeServerProcessId(IntPtr Pipe, out uint ServerProcessId);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool GetNamedPipeServerSessionId(IntPtr Pipe, out uint ServerSessionId);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool OpenProcessToken(IntPtr ProcessHandle, TokenAccessLevels DesiredAccess, out IntPtr TokenHandle);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool CloseHandle(IntPtr hObject);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId);

            /// <summary>
            /// ntdll functions report failure through the NTSTATUS they return, not through the
            /// last error.
            /// </summary>
            [DllImport("ntdll.dll")]
            public static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
                ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern int GetPackageFamilyName(IntPtr hProcess, ref uint packageFamilyNameLength, StringBuilder packageFamilyName);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool CloseServiceHandle(IntPtr hSCObject);

            [DllImport("wintrust.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool CryptCATAdminAcquireContext2(ref IntPtr phCatAdmin, IntPtr pgSubsystem, string pwszHashAlgorithm,
                ref CERT_STRONG_SIGN_PARA pStrongHashPolicy, uint dwFlags);

            [DllImport("wintrust.dll", SetLastError = true)]
            public static extern bool CryptCATAdminCalcHashFromFileHandle2(IntPtr hCatAdmin, IntPtr hFile, ref uint pcbHash, IntPtr pbHash, uint dwFlags);

            [DllImport("wintrust.dll", SetLastError = true)]
            public static extern bool CryptCATAdminReleaseContext(IntPtr hCatAdmin, uint dwFlags);

            [DllImport("wintrust.dll", SetLastError = true)]
            public static extern IntPtr CryptCATAdminEnumCatalogFromHash(IntPtr hCatAdmin, IntPtr pbHash, uint cbHash, uint dwFlags, ref IntPtr phPrevCatInfo);

            [DllImport("wintrust.dll", SetLastError = true)]
            public static extern bool CryptCATAdminReleaseCatalogContext(IntPtr hCatAdmin, IntPtr hCatInfo, uint dwFlags);

            [DllImport("wintrust.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool CryptCATCatalogInfoFromContext(IntPtr hCatInfo, ref CATALOG_INFO psCatInfo, uint dwFlags);

            [DllImport("ntdll.dll")]
            public static extern int RtlGetVersion(ref OSVERSIONINFOEXW versionInfo);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern uint GetWindowsDirectory(StringBuilder lpBuffer, uint uSize);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr OpenSCManagerW(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess);

            /// <summary>
            /// The W entry point is named explicitly to match the Unicode CharSet.
            /// </summary>
            [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool QueryServiceStatusEx(IntPtr hService, int InfoLevel, IntPtr lpBuffer, int cbBufSize, out int pcbBytesNeeded);

            [DllImport("advapi32.dll", EntryPoint = "QueryServiceConfigW", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool QueryServiceConfig(IntPtr hService, IntPtr lpServiceConfig, int cbBufSize, out int pcbBytesNeeded);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

            [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int WTSQuerySessionInformation(IntPtr hServer, int SessionId, WTS_INFO_CLASS WTSInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

            [DllImport("wtsapi32.dll")]
            public static extern void WTSFreeMemory(IntPtr pMemory);

            [DllImport("user32.dll")]
            public static extern IntPtr GetForegroundWindow();

            [DllImport("user32.dll")]
            public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

            [DllImport("kernel32.dll")]
            public static extern uint GetCurrentThreadId();

            [DllImport("user32.dll")]
            public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

            [DllImport("user32.dll")]
            public static extern bool SetForegroundWindow(IntPtr hWnd);
        }
    }
}
