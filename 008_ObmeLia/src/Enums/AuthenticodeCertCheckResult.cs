/*
 * Possible outcomes of an Authenticode certificate check against the app, a file, or a trusted
 * peer's leaf and root certificates.
 */
namespace ObmeLia.Enums
{
    public enum AuthenticodeCertCheckResult
    {
        CertsMatch,
        AppCertInvalid,
        FileCertInvalid,
        TrustedPeerCertValid,
        TrustedPeerLeafCertInvalid,
        TrustedPeerRootCaCertInvalid
    }
}
