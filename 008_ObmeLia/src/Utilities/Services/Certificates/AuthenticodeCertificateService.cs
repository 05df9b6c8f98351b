using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using ObmeLia.Configuration;
using ObmeLia.Enums;
using ObmeLia.Logging;
using static ObmeLia.InteropConstants.AuthenticodeCert;

namespace ObmeLia.Utilities.Services.Certificates
{
    /// <summary>
    /// Checks Authenticode signatures of files, and who signed them: the signer's leaf common name
    /// and the SHA-256 thumbprint of the chain's root must be on the allowed lists.
    /// </summary>
    public class AuthenticodeCertificateService : IAuthenticodeCertificateService
    {
        private static readonly ILog logger = LogManager.GetLogger<AuthenticodeCertificateService>();

        private readonly IWin32Wrapper _win32Wrapper;
        private readonly IMarshalWrapper _marshalWrapper;
        private readonly ISignedCmsService _signedCmsService;
        private readonly IFileSignatureVerifier _fileSignatureVerifier;
        private readonly IFileSignatureCatalogLocator _fileSignatureCatalogLocator;
        private readonly IHashingService _hashingService;

        public AuthenticodeCertificateService(IWin32Wrapper win32Wrapper, IMarshalWrapper marshalWrapper, ISignedCmsService signedCmsService,
            IFileSignatureVerifier fileSignatureVerifier, IFileSignatureCatalogLocator fileSignatureCatalogLocator, IHashingService hashingService)
        {
            _win32Wrapper = win32Wrapper;
            _marshalWrapper = marshalWrapper;
            _signedCmsService = signedCmsService;
            _fileSignatureVerifier = fileSignatureVerifier;
            _fileSignatureCatalogLocator = fileSignatureCatalogLocator;
            _hashingService = hashingService;
        }

        /// <summary>
        /// FileVersionInfo.GetVersionInfo throws for a missing file. With
        /// resolveOsSignersForNativeOsBinary, a file without an embedded signature is judged by the
        /// first catalog listing its hash. CommonName is then the catalog signer's.
        /// </summary>
        public AuthenticodeCertificateValidationData ExtractCertificateValidationData(string fileName, bool doRevocationCheck = false, bool resolveOsSignersForNativeOsBinary = false)
        {
            var signedFile = fileName;
            var result = new AuthenticodeCertificateValidationData
            {
                SignatureCheckResult = _fileSignatureVerifier.IsFileSignatureValid(fileName, doRevocationCheck),
                FileDescription = FileVersionInfo.GetVersionInfo(fileName).FileDescription
            };

            // Windows' own binaries carry no embedded signature; the catalog that lists the
            // file's hash is signed instead.
            if (result.SignatureCheckResult == FileSignatureCheckResult.NoSignature && resolveOsSignersForNativeOsBinary)
            {
                // Only the first catalog is used. When none lists the hash, signedFile is null,
                // Valid is false, and NoSignature stays as the result.
                signedFile = _fileSignatureCatalogLocator.FindCatalogs(fileName).FirstOrDefault();
                if (signedFile != null)
                {
                    result.SignatureCheckResult = _fileSignatureVerifier.IsFileSignatureValid(signedFile, doRevocationCheck);
                }
            }

            result.Valid = signedFile != null && result.SignatureCheckResult == FileSignatureCheckResult.Valid;
            if (result.Valid)
            {
                // CommonName stays null when the signed message or its signer cannot be read, even
                // though Valid is true.
                result.CommonName = GetSigningCertificate(signedFile)?.GetNameInfo(X509NameType.SimpleName, false);
            }

            return result;
        }

        public AuthenticodeCertCheckResult CheckTrustedPeerCertificateIsValid(string filePath)
        {
            // Passes only when the leaf common name and the root's SHA-256 thumbprint are both on
            // the trusted peer lists.
            return CheckSigner(filePath, Constants.TrustedPeerMessaging.TrustedCertificateAllowedLeafCommonNames,
                Constants.TrustedPeerMessaging.TrustedCertificateAllowedRootThumbprints);
        }

        public bool IsSignedByValnovanOrCalranex(string filePath)
        {
            // The reason for a failure is lost; only TrustedPeerCertValid gives true.
            return CheckTrustedPeerCertificateIsValid(filePath) == AuthenticodeCertCheckResult.TrustedPeerCertValid;
        }

        public bool IsSignedByValnovan(string filePath)
        {
            // Same check as the trusted peer one, against the narrower lists.
            return CheckSigner(filePath, Constants.TrustedPeerMessaging.ValnovanOnlyAllowedLeafCommonNames,
                Constants.TrustedPeerMessaging.ValnovanOnlyAllowedRootThumbprints) == AuthenticodeCertCheckResult.TrustedPeerCertValid;
        }

        private AuthenticodeCertCheckResult CheckSigner(string filePath, string[] allowedLeafCommonNames, string[] allowedRootThumbprints)
        {
            // No revocation check is done here. Only embedded signatures count, so a
            // catalog-signed file ends as FileCertInvalid.
            var signatureCheck = _fileSignatureVerifier.IsFileSignatureValid(filePath);
            var message = signatureCheck == FileSignatureCheckResult.Valid ? GetSignedMessage(filePath) : null;
            // WinVerifyTrust has already checked the signature above, so the message is only
            // parsed here.
            var leaf = message == null ? null : _signedCmsService.ExtractCertFromSignedCms(message, checkSignatureValidity: false);
            if (leaf == null)
            {
                logger.Debug($"No valid signature on {filePath}: {signatureCheck}");
                return AuthenticodeCertCheckResult.FileCertInvalid;
            }

            var commonName = leaf.GetNameInfo(X509NameType.SimpleName, false);
            // Exact, case-sensitive match of the simple name.
            if (!allowedLeafCommonNames.Contains(commonName))
            {
                logger.Debug($"{filePath} is signed by {commonName}, which is not allowed");
                return AuthenticodeCertCheckResult.TrustedPeerLeafCertInvalid;
            }

            // The chain is built from the certificates in the signature; it need not end in a
            // root the machine trusts, since the root is matched against the pinned thumbprints.
            using var chain = new X509Chain();
            // Revocation is not checked while building the chain.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            var signatureCertificates = _signedCmsService.ExtractCertChainFromSignedCms(message, checkSignatureValidity: false);
            if (signatureCertificates != null)
            {
                chain.ChainPolicy.ExtraStore.AddRange(signatureCertificates);
            }

            // The last element is the topmost certificate reached. If no issuer is found, that is
            // the leaf itself, and the leaf's thumbprint must then be on the list.
            chain.Build(leaf);
            var root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
            // The 32 hash bytes become 64 hex digits joined by 31 colons, 95 characters in all,
            // such as "AB:01:…". The comparison ignores case.
            var rootThumbprint = BitConverter.ToString(_hashingService.ComputeSha256Hash(root.RawData)).Replace('-', ':');
            if (!allowedRootThumbprints.Contains(rootThumbprint, StringComparer.OrdinalIgnoreCase))
            {
                logger.Debug($"{filePath} chains to root {rootThumbprint}, which is not allowed");
                return AuthenticodeCertCheckResult.TrustedPeerRootCaCertInvalid;
            }

            return AuthenticodeCertCheckResult.TrustedPeerCertValid;
        }

        private X509Certificate2 GetSigningCertificate(string fileName)
        {
            var message = GetSignedMessage(fileName);
            return message == null ? null : _signedCmsService.ExtractCertFromSignedCms(message, checkSignatureValidity: false);
        }

        /// <summary>
        /// The PKCS #7 signed message of a signed file or catalog, or null if it has none.
        /// </summary>
        private byte[] GetSignedMessage(string fileName)
        {
            var certStore = IntPtr.Zero;
            var cryptMsg = IntPtr.Zero;
            var context = IntPtr.Zero;
            var path = Marshal.StringToHGlobalUni(fileName);
            try
            {
                // Any failure, including content of another type, gives null.
                if (!_win32Wrapper.CryptQueryObject(CERT_QUERY_OBJECT_FILE, path, CERT_QUERY_CONTENT_FLAG_PKCS7, CERT_QUERY_FORMAT_FLAG_ALL, 0,
                        out _, out _, out _, ref certStore, ref cryptMsg, ref context))
                {
                    return null;
                }

                var size = 0;
                // The first call, without a buffer, gives the message size. The second call fills
                // a buffer of that size.
                if (!_win32Wrapper.CryptMsgGetParam(cryptMsg, CMSG_ENCODED_MESSAGE, 0, null, ref size))
                {
                    return null;
                }

                var message = new byte[size];
                return _win32Wrapper.CryptMsgGetParam(cryptMsg, CMSG_ENCODED_MESSAGE, 0, message, ref size) ? message : null;
            }
            finally
            {
                // The path is freed on every path. The message and the store are closed only when
                // they were opened.
                _marshalWrapper.FreeHGlobal(path);
                if (cryptMsg != IntPtr.Zero)
                {
                    _win32Wrapper.CryptMsgClose(cryptMsg);
                }

                if (certStore != IntPtr.Zero)
                {
                    _win32Wrapper.CertCloseStore(certStore, 0);
                }
            }
        }
    }
}
