using ObmeLia.Enums;

namespace ObmeLia.Utilities.Services.Certificates
{
    /// <summary>
    /// The outcome of a file's signature check, with the signer's common name and the file's
    /// description.
    /// </summary>
    public class AuthenticodeCertificateValidationData
    {
        public bool Valid { get; set; }

        public string CommonName { get; set; }

        public string FileDescription { get; set; }

        public FileSignatureCheckResult SignatureCheckResult { get; set; }
    }
}
