using System.Runtime.Serialization;

namespace ObmeLia.DesktopAuthenticator.Models
{
    /// <summary>
    /// With DataContract, only members marked DataMember are serialized, under their Name values.
    /// Renaming a property keeps the wire format, but changing a Name changes the field the
    /// receiver reads.
    /// </summary>
    [DataContract]
    public class EnrollAdditionalAuthenticatorKeypairPayload
    {
        /// <summary>
        /// Ties this request to the enrollment transaction; a default Guid is still serialized.
        /// </summary>
        [DataMember(Name = "txid")]
        public System.Guid TransactionId { get; set; }

        /// <summary>
        /// Copied from the enrollment data so the request joins the same trace group.
        /// </summary>
        [DataMember(Name = "req_trace_group")]
        public string RequestTraceGroup { get; set; }

        /// <summary>
        ///   The public key to enroll.
        /// </summary>
        [DataMember(Name = "new_public_key")]
        public string NewPublicKey { get; set; }

        /// <summary>
        ///   True if one of the biometric PublicKeyCredential options was used to invoke key generation.
        /// </summary>
        [DataMember(Name = "biometrics_used")]
        public bool BiometricsUsed { get; set; }

        /// <summary>
        ///   The existing device id to associate to.
        /// </summary>
        [DataMember(Name = "dakey")]
        public string DesktopAuthenticatorKey { get; set; }

        /// <summary>
        ///   The associated account key that owns the device.
        /// </summary>
        [DataMember(Name = "akey")]
        public string AccountKey { get; set; }

        /// <summary>
        ///   The user key that contains the account to add the device to
        /// </summary>
        [DataMember(Name = "ukey")]
        public string UserKey { get; set; }

        /// <summary>
        ///   True if this enrollment was cancelled by the user during the key generation stage.
        /// </summary>
        [DataMember(Name = "cancelled_by_user")]
        public bool CancelledByUser { get; set; }
    }
}
