/*
 * Defines the native records and option enums passed to the Windows trust verification call that
 * checks a file's signature. WinTrustData defaults to no UI, no revocation check, a file target,
 * an ignored state action and execute context, so a plain file check needs only FileInfoPtr,
 * pointing to a marshalled WinTrustFileInfo. Both records are classes with sequential layout, so
 * the native side receives a pointer, and each one computes its own size field from its marshalled
 * layout.
 */
using ObmeLia.Enums;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ObmeLia.Utilities
{
    // https://docs.microsoft.com/en-us/windows/win32/api/wintrust/ns-wintrust-wintrust_data
    // Describes the action to take for the spcified trust operation
    internal enum WinTrustUIContext : uint
    {
        EXECUTE = 0,
        INSTALL = 1
    }

    // https://docs.microsoft.com/en-us/windows/win32/api/wintrust/ns-wintrust-wintrust_data
    // Specifies the user interface options.
    internal enum WinTrustDataUIChoice : uint
    {
        ALL = 1,
        NONE = 2,
        NOBAD = 3,
        NOGOOD = 4,
    }

    // https://docs.microsoft.com/en-us/windows/win32/api/wintrust/ns-wintrust-wintrust_data
    // Specifies how to check for revocation
    [Flags]
    internal enum WinTrustRevocationChecks : uint
    {
        NONE = 0,
        WHOLECHAIN = 1
    }

    // https://docs.microsoft.com/en-us/windows/win32/api/wintrust/ns-wintrust-wintrust_data
    // Specifies behavior options
    [Flags]
    internal enum WinTrustProviderFlags : uint
    {
        NONE = 0,
        USE_IE4_TRUST_FLAG = 0x00000001,
        NO_IE4_CHAIN_FLAG = 0x00000002,
        NO_POLICY_USAGE_FLAG = 0x00000004,
        /// <summary>
        /// The REVOCATION_CHECK values choose how much of the certificate chain is checked;
        /// WinTrustData defaults to REVOCATION_CHECK_NONE.
        /// </summary>
        REVOCATION_CHECK_NONE = 0x00000010,
        REVOCATION_CHECK_END_CERT = 0x00000020,
        REVOCATION_CHECK_CHAIN = 0x00000040,
        REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT = 0x00000080,
        SAFER_FLAG = 0x00000100,
        HASH_ONLY_FLAG = 0x00000200,
        USE_DEFAULT_OSVER_CHECK = 0x00000400,
        LIFETIME_SIGNING_FLAG = 0x00000800,
        CACHE_ONLY_URL_RETRIEVAL = 0x00001000,
        DISABLE_MD2_MD4 = 0x00002000,
        MOTW = 0x00004000
    }

    // https://docs.microsoft.com/en-us/windows/win32/api/wintrust/ns-wintrust-wintrust_data
    // Specifies the work to be performed
    internal enum WinTrustStateAction : uint
    {
        IGNORE = 0,
        /// <summary>
        /// A VERIFY call can leave state in StateData; a later CLOSE call with the same data
        /// releases it.
        /// </summary>
        VERIFY = 0x00000001,
        CLOSE = 0x00000002,
        AUTO_CACHE = 0x00000003,
        AUTO_CACHE_FLUSH = 0x00000004
    }

    // https://docs.microsoft.com/en-us/windows/win32/api/wintrust/ns-wintrust-wintrust_data
    // Specifies the type of information passed to the function pInfoStruct member
    internal enum WinTrustUnionChoice : uint
    {
        /// <summary>
        /// Selects which pointer the native side reads; FILE means FileInfoPtr must point to a
        /// WinTrustFileInfo.
        /// </summary>
        FILE = 0x00000001,
        CATALOG = 0x00000002,
        BLOB = 0x00000003,
        SIGNER = 0x00000004,
        CERT = 0x00000005
    }

    // https://docs.microsoft.com/en-us/windows/win32/api/wintrust/ns-wintrust-wintrust_file_info
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WinTrustFileInfo
    {
        /// <summary>
        /// Computed from the marshalled layout, so adding or reordering fields keeps the size in
        /// step with the record.
        /// </summary>
        public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
        /// <summary>
        /// A raw pointer, so the caller must allocate the path as an unmanaged UTF-16 string and
        /// free it after the call.
        /// </summary>
        public IntPtr FilePath;
        /// <summary>
        /// Left zero, so the native side opens the file from FilePath itself.
        /// </summary>
        public IntPtr hFile = IntPtr.Zero;
        public IntPtr pgKnownSubject = IntPtr.Zero;
    }

    // https://docs.microsoft.com/en-us/windows/win32/api/wintrust/ns-wintrust-wintrust_data
    // A class, so that WinVerifyTrust receives a pointer to it.
    [StructLayout(LayoutKind.Sequential)]
    public class WinTrustData
    {
        internal uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
        internal IntPtr PolicyCallbackData = IntPtr.Zero;
        internal IntPtr SIPClientData = IntPtr.Zero;
        /// <summary>
        /// No UI by default, so verification does not prompt the user.
        /// </summary>
        internal WinTrustDataUIChoice UIChoice = WinTrustDataUIChoice.NONE;
        internal WinTrustRevocationChecks RevocationChecks = WinTrustRevocationChecks.NONE;
        internal WinTrustUnionChoice UnionChoice = WinTrustUnionChoice.FILE;
        /// <summary>
        /// Not initialised: the caller must set it to a marshalled WinTrustFileInfo to match
        /// UnionChoice FILE.
        /// </summary>
        internal IntPtr FileInfoPtr;
        /// <summary>
        /// IGNORE keeps no state, so no CLOSE call is needed afterwards.
        /// </summary>
        internal WinTrustStateAction StateAction = WinTrustStateAction.IGNORE;
        internal IntPtr StateData = IntPtr.Zero;
        internal IntPtr URLReference = IntPtr.Zero;
        /// <summary>
        /// Defaults to no revocation check; a revocation check needs this value and
        /// RevocationChecks changed.
        /// </summary>
        internal WinTrustProviderFlags ProvFlags = WinTrustProviderFlags.REVOCATION_CHECK_NONE;
        internal WinTrustUIContext UIContext = WinTrustUIContext.EXECUTE;
        internal IntPtr SignatureSettings = IntPtr.Zero;
    }
}
