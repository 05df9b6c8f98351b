/*
 * Interop types for a strong-signature parameter struct passed to native code, with the SHA-256
 * algorithm name and the two forms the info can take.
 */
using System.Runtime.InteropServices;


namespace ObmeLia.Utilities
{
    /// <summary>
    /// Used for the algorithm defined in the <see cref="CertStrongSignAlgorithm"/> class.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_STRONG_SIGN_PARA
    {
        /// <summary>
        /// Must hold the marshaled size of this struct before it is passed to native code.
        /// </summary>
        public uint cbSize;
        [MarshalAs(UnmanagedType.U4)]
        public CertStrongSignInfoChoice dwInfoChoice;
        [MarshalAs(UnmanagedType.LPStr)]
        public string pszOID;
    }

    public static class CertStrongSignAlgorithm
    {
        public const string BCRYPT_SHA256_ALGORITHM = "SHA256";
    }

    public enum CertStrongSignInfoChoice
    {
        CERT_STRONG_SIGN_SERIALIZED_INFO_CHOICE = 1,
        CERT_STRONG_SIGN_OID_INFO_CHOICE = 2
    }
}
