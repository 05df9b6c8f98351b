using ObmeLia.Enums;

namespace ObmeLia.Utilities.Services.Certificates
{
    /// <summary>
    /// IAuthenticodeCertificateService.cs
    /// </summary>
    public interface IAuthenticodeCertificateService
    {
        /// <summary>
        /// Revocation checks and resolving Windows' catalog signers are both opt-in and off by default.
        /// </summary>
        AuthenticodeCertificateValidationData ExtractCertificateValidationData(string fileName, bool doRevocationCheck = false, bool resolveOsSignersForNativeOsBinary = false);
        AuthenticodeCertCheckResult CheckTrustedPeerCertificateIsValid(string filePath);
        /// <summary>
        /// True when the file is signed by either of the two named publishers.
        /// </summary>
        bool IsSignedByValnovanOrCalranex(string filePath);
        bool IsSignedByValnovan(string filePath);
    }
}
