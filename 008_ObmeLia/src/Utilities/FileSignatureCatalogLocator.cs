using System;
using System.Collections.Generic;
using System.IO;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Finds the Windows catalog files (.cat) that list a file's hash, for files that carry no
    /// embedded signature, as most Windows binaries do.
    /// </summary>
    public class FileSignatureCatalogLocator : IFileSignatureCatalogLocator
    {
        // szOID_CERT_STRONG_SIGN_OS_1: the strong signature policy of the operating system.
        private const string StrongSignOsPolicyOid = "1.3.6.1.4.1.311.72.1.1";

        private readonly IWin32Wrapper _win32Wrapper;
        private readonly IMarshalWrapper _marshalWrapper;

        public FileSignatureCatalogLocator(IWin32Wrapper win32Wrapper, IMarshalWrapper marshalWrapper)
        {
            _win32Wrapper = win32Wrapper;
            _marshalWrapper = marshalWrapper;
        }

        /// <summary>
        /// Returns the paths of every catalog that lists the file's hash, in enumeration order.
        /// Returns an empty list when the context or the hash cannot be obtained. File.OpenRead
        /// throws for a file that cannot be opened.
        /// </summary>
        public List<string> FindCatalogs(string fileName)
        {
            var catalogs = new List<string>();
            var catAdmin = IntPtr.Zero;
            var hash = IntPtr.Zero;
            var policy = new CERT_STRONG_SIGN_PARA
            {
                cbSize = (uint)_marshalWrapper.SizeOf(typeof(CERT_STRONG_SIGN_PARA)),
                dwInfoChoice = CertStrongSignInfoChoice.CERT_STRONG_SIGN_OID_INFO_CHOICE,
                pszOID = StrongSignOsPolicyOid
            };

            try
            {
                // A SHA-256 context under the strong signature policy. The file hash below is
                // computed with this algorithm.
                if (!_win32Wrapper.CryptCATAdminAcquireContext2(ref catAdmin, IntPtr.Zero, CertStrongSignAlgorithm.BCRYPT_SHA256_ALGORITHM, ref policy, 0))
                {
                    return catalogs;
                }

                using var file = File.OpenRead(fileName);
                // The raw handle is valid only while file is open. The using keeps file open until
                // the end of the try block, after the last use.
                var fileHandle = file.SafeFileHandle.DangerousGetHandle();

                // The first call, without a buffer, gives the hash size.
                uint hashSize = 0;
                _win32Wrapper.CryptCATAdminCalcHashFromFileHandle2(catAdmin, fileHandle, ref hashSize, IntPtr.Zero, 0);
                if (hashSize == 0)
                {
                    return catalogs;
                }

                // Sized from the first call. It is freed in the finally block on every path.
                hash = _marshalWrapper.AllocHGlobal((int)hashSize);
                if (!_win32Wrapper.CryptCATAdminCalcHashFromFileHandle2(catAdmin, fileHandle, ref hashSize, hash, 0))
                {
                    return catalogs;
                }

                // Each call releases the catalog context passed in as previous, the last one included.
                var previous = IntPtr.Zero;
                IntPtr catalog;
                while ((catalog = _win32Wrapper.CryptCATAdminEnumCatalogFromHash(catAdmin, hash, hashSize, 0, ref previous)) != IntPtr.Zero)
                {
                    // cbStruct must hold the structure size before the call, or the call fails.
                    var info = new CATALOG_INFO { cbStruct = (uint)_marshalWrapper.SizeOf(typeof(CATALOG_INFO)) };
                    if (_win32Wrapper.CryptCATCatalogInfoFromContext(catalog, ref info, 0))
                    {
                        catalogs.Add(info.wszCatalogFile);
                    }

                    // Set after info is read, because the next enumeration call releases this
                    // context.
                    previous = catalog;
                }
            }
            finally
            {
                if (hash != IntPtr.Zero)
                {
                    _marshalWrapper.FreeHGlobal(hash);
                }

                // The admin context is released whether enumeration finished or returned early.
                if (catAdmin != IntPtr.Zero)
                {
                    _win32Wrapper.CryptCATAdminReleaseContext(catAdmin, 0);
                }
            }

            return catalogs;
        }
    }
}
