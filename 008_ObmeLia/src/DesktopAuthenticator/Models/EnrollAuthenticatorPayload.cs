using System;
using System.Runtime.Serialization;

namespace ObmeLia.DesktopAuthenticator.Models
{
    /// <summary>
    /// Class to represent the payload in a request to enroll an authenticator.
    /// </summary>
    [DataContract]
    public class EnrollAuthenticatorPayload
    {
        /// <summary>
        /// The DataMember names form the wire format, so renaming a property is safe but changing a
        /// Name string changes the serialized payload.
        /// </summary>
        [DataMember(Name = "txid")]
        public Guid TransactionId { get; set; }

        [DataMember(Name = "req_trace_group")]
        public string RequestTraceGroup { get; set; }

        /// <summary>
        /// The public portion of the key pair stored in the enroll request.
        /// </summary>
        [DataMember(Name = "desk_auth_public_key")]
        public string DesktopAuthenticatorPublicKey { get; set; }

        /// <summary>
        /// The type of the desktop authenticator keypair's key.
        /// </summary>
        [DataMember(Name = "desk_auth_keypair_type")]
        public string KeypairType { get; set; }

        /// <summary>
        /// Identifier for the desktop authenticator key corresponding to the
        /// desktop authenticator private key stored in the Windows Hello KeyCredential.
        /// </summary>
        [DataMember(Name = "dakey")]
        public string DesktopAuthenticatorKey { get; set; }

        /// <summary>
        /// ValidOriginNonceAttribute accepts 32 to 1024 characters from A-Z, a-z, 0-9, underscore
        /// and hyphen, though nothing here applies it to this property.
        /// </summary>
        [DataMember(Name = "origin_nonce")]
        public string OriginNonce { get; set; }

        [DataMember(Name = "akey")]
        public string AccountKey { get; set; }

        [DataMember(Name = "ukey")]
        public string UserKey { get; set; }

        /// <summary>
        /// A bool member serializes as false when never set, so an unset value reads the same as
        /// not cancelled.
        /// </summary>
        [DataMember(Name = "cancelled_by_user")]
        public bool CancelledByUser { get; set; }

        [DataMember(Name = "authenticator_health_check_data")]
        public AuthenticatorHealthCheckData AuthenticatorHealthCheckData { get; set; }
    }
}
