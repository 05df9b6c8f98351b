/*
 * Holds integer constants for Win32 interop: certificate-query content and format flags, and Win32
 * error codes to compare against. Each flag is built by shifting 1 left by its matching type
 * number, so every content or format type owns one bit. Several types can then be accepted at once
 * by OR-ing their flags together.
 */
namespace ObmeLia
{
    public class InteropConstants
    {
        public static class AuthenticodeCert
        {
            public const int CMSG_ENCODED_MESSAGE = 0x0000001d;

            public const int CERT_QUERY_OBJECT_FILE = 0x00000001;

            public const int CERT_QUERY_CONTENT_PKCS7_SIGNED = 8;
            public const int CERT_QUERY_CONTENT_PKCS7_UNSIGNED = 9;
            public const int CERT_QUERY_CONTENT_PKCS7_SIGNED_EMBED = 10;

            /// <summary>
            /// The signed type 8 gives 1 &lt;&lt; 8 = 256. Unsigned (9) gives 512 and
            /// signed-embedded (10) gives 1024.
            /// </summary>
            public const int CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED = 1 << CERT_QUERY_CONTENT_PKCS7_SIGNED;
            public const int CERT_QUERY_CONTENT_FLAG_PKCS7_UNSIGNED = 1 << CERT_QUERY_CONTENT_PKCS7_UNSIGNED;
            public const int CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED = 1 << CERT_QUERY_CONTENT_PKCS7_SIGNED_EMBED;

            /// <summary>
            /// 256 | 512 | 1024 = 1792, which accepts any of the three PKCS #7 content kinds.
            /// </summary>
            public const int CERT_QUERY_CONTENT_FLAG_PKCS7 = CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED |
                CERT_QUERY_CONTENT_FLAG_PKCS7_UNSIGNED |
                CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED;

            public const int CERT_QUERY_FORMAT_BINARY = 1;
            public const int CERT_QUERY_FORMAT_BASE64_ENCODED = 2;
            public const int CERT_QUERY_FORMAT_ASN_ASCII_HEX_ENCODED = 3;

            /// <summary>
            /// Binary (1) gives 2, Base64 (2) gives 4 and ASN ASCII hex (3) gives 8, so the
            /// combined ALL flag below is 14.
            /// </summary>
            public const int CERT_QUERY_FORMAT_FLAG_BINARY = 1 << CERT_QUERY_FORMAT_BINARY;
            public const int CERT_QUERY_FORMAT_FLAG_BASE64_ENCODED = 1 << CERT_QUERY_FORMAT_BASE64_ENCODED;
            public const int CERT_QUERY_FORMAT_FLAG_ASN_ASCII_HEX_ENCODED = 1 << CERT_QUERY_FORMAT_ASN_ASCII_HEX_ENCODED;
            public const int CERT_QUERY_FORMAT_FLAG_ALL = CERT_QUERY_FORMAT_FLAG_BINARY |
                CERT_QUERY_FORMAT_FLAG_BASE64_ENCODED |
                CERT_QUERY_FORMAT_FLAG_ASN_ASCII_HEX_ENCODED;
        }

        /// <summary>
        /// Numbers match the Windows system error codes that GetLastError reports.
        /// </summary>
        public static class Win32ErrorCodes
        {
            public const int ERROR_FILE_NOT_FOUND = 2;
            public const int ERROR_INVALID_HANDLE = 6;
            public const int ERROR_GEN_FAILURE = 31;
            public const int ERROR_INVALID_PARAMETER = 87;
            public const int ERROR_BROKEN_PIPE = 109;
            public const int ERROR_IO_INCOMPLETE = 996;
            public const int ERROR_NO_DATA = 232;
            public const int ERROR_PIPE_NOT_CONNECTED = 233;
        }
    }
}
