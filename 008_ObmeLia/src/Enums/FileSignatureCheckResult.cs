/*
 * Names the results of a file signature check; zero is the valid result.
 */
namespace ObmeLia.Enums
{
    /// <summary>
    /// Backed by uint because each failure code is above int.MaxValue.
    /// </summary>
    public enum FileSignatureCheckResult : uint
    {
        Valid = 0,
        NoSignature = 0x800B0100,
        FileError = 0x80092003,
        BadDigest = 0x80096010,
        UnknownProvider = 0x800B0001,
        UntrustedRoot = 0x800B0109,
        ExplicitDistrust = 0x800B0111,
        CertificateExpired = 0x800B0101,
        UnknownFailure = 0x800B010B,
        RevokedCertificate = 0x800B010C,
        UnknownSubject = 0x800B0003,
    }
}
