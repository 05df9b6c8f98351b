using ObmeLia.Enums;

namespace ObmeLia.Utilities
{
    public interface IFileSignatureVerifier
    {
        /// <summary>
        /// Returns FileSignatureCheckResult, the same type as IWinVerify.VerifyTrust.
        /// </summary>
        FileSignatureCheckResult IsFileSignatureValid(string fileName);
    }
}
