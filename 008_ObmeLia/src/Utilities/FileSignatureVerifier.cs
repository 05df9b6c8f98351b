using System;
using System.Runtime.InteropServices;
using ObmeLia.Enums;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Checks a file's embedded Authenticode signature with WinVerifyTrust.
    /// </summary>
    public class FileSignatureVerifier : IFileSignatureVerifier, IWinVerify
    {
        // WINTRUST_ACTION_GENERIC_VERIFY_V2
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        // INVALID_HANDLE_VALUE: no window, so WinVerifyTrust shows no UI.
        private static readonly nint NoWindow = -1;

        /// <summary>
        /// Checks only an embedded signature. A file signed only through a catalog gives
        /// NoSignature. Revocation checking is off unless requested.
        /// </summary>
        public FileSignatureCheckResult IsFileSignatureValid(string fileName, bool doRevocationCheck = false)
        {
            var fileInfo = new WinTrustFileInfo { FilePath = Marshal.StringToHGlobalUni(fileName) };
            var fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                // fDeleteOld is false because the block was just allocated and holds no earlier
                // structure to free.
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                var trustData = new WinTrustData { FileInfoPtr = fileInfoPtr };
                if (doRevocationCheck)
                {
                    // Every certificate in the chain is checked for revocation except the root.
                    trustData.RevocationChecks = WinTrustRevocationChecks.WHOLECHAIN;
                    trustData.ProvFlags = WinTrustProviderFlags.REVOCATION_CHECK_CHAIN_EXCLUDE_ROOT;
                }

                return VerifyTrust(NoWindow, GenericVerifyV2, trustData);
            }
            finally
            {
                // Both buffers are freed only after WinVerifyTrust returns. trustData points to
                // fileInfoPtr, which points to the path string.
                Marshal.FreeHGlobal(fileInfoPtr);
                Marshal.FreeHGlobal(fileInfo.FilePath);
            }
        }

        public FileSignatureCheckResult VerifyTrust(nint handle, Guid guidAction, WinTrustData wtd)
        {
            // The return value is cast without mapping. A code that FileSignatureCheckResult does
            // not name passes through as an unnamed enum value.
            return (FileSignatureCheckResult)WinVerifyTrust(handle, guidAction, wtd);
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(nint hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In] WinTrustData pWVTData);
    }
}
