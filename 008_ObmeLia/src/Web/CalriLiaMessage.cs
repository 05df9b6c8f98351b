using System.Runtime.Serialization;

namespace ObmeLia.Web
{
    [ DataContract ]
    public class CalriLiaMessage
    {
        //Reserving the first hundred error codes for future use.
        public enum CalriLiaErrors
        {
            /// <summary>
            /// Codes step by hundreds, so new codes can sit between these groups without
            /// renumbering.
            /// </summary>
            UpstreamHostRefusedConnection = 100,
            GetRelayFailed = 200,
            CertificateError = 300
        }

        /// <summary>
        /// Optional on read; when the field is absent the value is zero, which matches no named
        /// error.
        /// </summary>
        [ DataMember ( Name = "error_code", IsRequired = false ) ]
        public CalriLiaErrors ErrorCode { get; set; }
    }
}
