using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.X509Certificates;

namespace ObmeLia.Utilities.Services.Certificates
{
    /// <summary>
    /// Both methods check the signature unless checkSignatureValidity is passed as false.
    /// </summary>
    public interface ISignedCmsService
    {
        /// <summary>
        /// This method extracts the signing certificate from a signed message.
        /// </summary>
        /// <param name="vData"></param>
        /// <param name="checkSignatureValidity"></param>
        /// <returns>signing certificate</returns>
        X509Certificate2 ExtractCertFromSignedCms(byte[] vData, bool checkSignatureValidity = true);

        /// <summary>
        /// This method extracts the signing certificate chain from a signed message.
        /// </summary>
        /// <param name="vData"></param>
        /// <param name="checkSignatureValidity"></param>
        /// <returns>signing certificate</returns>
        X509Certificate2Collection ExtractCertChainFromSignedCms(byte[] vData, bool checkSignatureValidity = true);
    }
}
