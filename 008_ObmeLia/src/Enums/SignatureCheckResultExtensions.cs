/*
 * Maps each file signature check outcome to the string sent to the API; several names differ from
 * the enum, such as BadDigest to file_hash_does_not_match and UntrustedRoot to
 * untrusted_certificate.
 */
namespace ObmeLia.Enums
{
    public static class SignatureCheckResultExtensions
    {
        public static string ToApiString(this FileSignatureCheckResult me)
        {
            switch (me)
            {
                case FileSignatureCheckResult.Valid:
                    return "validated";
                case FileSignatureCheckResult.NoSignature:
                    return "no_signature";
                case FileSignatureCheckResult.BadDigest:
                    return "file_hash_does_not_match";
                case FileSignatureCheckResult.UnknownProvider:
                    return "unknown_provider";
                case FileSignatureCheckResult.UntrustedRoot:
                    return "untrusted_certificate";
                case FileSignatureCheckResult.ExplicitDistrust:
                    return "explicit_distrust";
                case FileSignatureCheckResult.CertificateExpired:
                    return "certificate_expired";
                case FileSignatureCheckResult.UnknownSubject:
                    return "unknown_file_type";
                case FileSignatureCheckResult.UnknownFailure:
                    return "unknown_failure";
                case FileSignatureCheckResult.RevokedCertificate:
                    return "certificate_revoked";
                // Values without a case, including any other enum member or an out-of-range
                // integer cast to the enum, fall here and read as unknown_invalid_status, distinct
                // from UnknownFailure's unknown_failure.
                default:
                    return "unknown_invalid_status";
            }
        }
    }
}
