using ObmeLia.Enums;

namespace ObmeLia.Utilities.Services.Certificates
{
    /// <summary>
    /// IAuthenticodeCertificateService.cs
    /// </summary>
    public interface IAuthenticodeCertificateService
    {
        /// <summary>
        /// Chain extraction and Windows signed catalogs are both opt-in and off by default.
        /// </summary>
        AuthenticodeCertificateValidationData ExtractCertificateValidationData(string fileName, bool extractCertificateChain = false, bool useWindowsSignedCatalogs = false);
        AuthenticodeCertCheckResult CheckTrustedPeerCertificateIsValid(string filePath);
        /// <summary>
        /// True when the file is signed by either of the two named publishers.
        /// </summary>
        bool IsSignedByValnovanOrCalranex(string filePath);
        bool IsSignedByValnovan(string filePath);
    }
}
