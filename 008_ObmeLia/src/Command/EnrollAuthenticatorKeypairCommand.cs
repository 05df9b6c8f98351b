/*
 * Holds one command to enroll an authenticator keypair: a transaction id, a trace group, three
 * keys, an enrollment URL and a biometrics flag. The constructor sets every serialized property,
 * and the non-public setters keep later changes inside the assembly or the class. Wire names come
 * from the DataMember attributes, and each member marked IsRequired must be present when the
 * object is deserialized.
 */
using ObmeLia.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ObmeLia.Command
{
    [DataContract]
    public class EnrollAuthenticatorKeypairCommand : IPostCommand
    {
        /// <summary>
        /// This is computed and not serialized, so the command kind is fixed by the class rather
        /// than by the payload.
        /// </summary>
        [IgnoreDataMember]
        public CommandType Type => CommandType.EnrollAuthenticatorKeypair;

        [DataMember(Name = "txid", IsRequired = true), Required]
        public Guid TransactionId { get; internal set; }

        [DataMember(Name = "req_trace_group", IsRequired = true), Required, ValidRequestTraceGroup]
        public string RequestTraceGroup { get; internal set; }

        [DataMember(Name = "akey", IsRequired = true), Required, ValidStandardKey]
        public string AccountKey { get; internal set; }
        
        [DataMember(Name = "dakey", IsRequired = true), Required, ValidStandardKey]
        public string DesktopAuthenticatorKey { get; internal set; }

        [DataMember(Name = "ukey", IsRequired = true), Required, ValidStandardKey]
        public string UserKey { get; internal set; }

        [DataMember(Name = "enroll_url", IsRequired = true), Required, PriveLio]
        public Uri EnrollmentUrl { get; internal set; }

        /// <summary>
        /// Unlike the other properties, this setter is private, so only code in this class can
        /// change it after construction.
        /// </summary>
        [DataMember(Name = "biometrics_required", IsRequired = true), Required]
        public bool BiometricsRequired { get; private set; }

        public EnrollAuthenticatorKeypairCommand(Guid transactionId, string requestTraceGroup, string accountKey, string desktopAuthenticatorKey, string userKey, Uri enrollmentUrl, bool biometricsRequired)
        {
            TransactionId = transactionId;
            RequestTraceGroup = requestTraceGroup;
            AccountKey = accountKey;
            DesktopAuthenticatorKey = desktopAuthenticatorKey;
            UserKey = userKey;
            EnrollmentUrl = enrollmentUrl;
            BiometricsRequired = biometricsRequired;
        }

        public void Validate()
        {
        }
    }
}
