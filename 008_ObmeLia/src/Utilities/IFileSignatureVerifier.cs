using ObmeLia.Enums;

namespace ObmeLia.Utilities
{
    public interface IFileSignatureVerifier
    {
        /// <summary>
        /// Returns FileSignatureCheckResult, the same type as IWinVerify.VerifyTrust. Revocation
        /// is checked only on request, since an unreachable revocation list can time out.
        /// </summary>
        FileSignatureCheckResult IsFileSignatureValid(string fileName, bool doRevocationCheck = false);
    }
}
