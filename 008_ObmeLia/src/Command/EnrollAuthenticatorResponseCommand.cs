/*
 * Carries the outcome of an authenticator enrollment as a post command, serialized through the
 * data contract under short snake-case names. It holds a transaction id, a trace group, three
 * keys, a continue URL and a success flag. The constructor fills every property and passes the
 * origin nonce to BasePostCommand. Validation rules sit on the properties as annotations.
 */
namespace ObmeLia.Command
{
    using System;
    using ObmeLia.DataAnnotations;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;

    [DataContract]
    public class EnrollAuthenticatorResponseCommand : BasePostCommand, IPostCommand
    {
        /// <summary>
        /// Kept out of the serialized payload, because the command type is fixed by the class
        /// rather than read from data.
        /// </summary>
        [IgnoreDataMember]
        public CommandType Type => CommandType.EnrollAuthenticatorResponse;

        [Required]
        [DataMember(Name = "txid", IsRequired = true)]
        public Guid TransactionId { get; internal set; }

        [Required]
        [ValidRequestTraceGroup]
        [DataMember(Name = "req_trace_group", IsRequired = true)]
        public string RequestTraceGroup { get; internal set; }

        [Required]
        [ValidStandardKey]
        [DataMember(Name = "dakey", IsRequired = true)]
        public string DesktopAuthenticatorKey { get; internal set; }

        [Required]
        [ValidStandardKey]
        [DataMember(Name = "akey", IsRequired = true)]
        public string AccountKey { get; internal set; }

        [Required]
        [ValidStandardKey]
        [DataMember(Name = "ukey", IsRequired = true)]
        public string UserKey { get; internal set; }

        [Required]
        [PriveLio]
        [DataMember(Name = "continue_url", IsRequired = true)]
        public Uri ContinueRegistrationUrl { get; internal set; }

        /// <summary>
        /// Unlike the other members, the data contract does not mark this one as required, so a
        /// payload without it deserializes as false.
        /// </summary>
        [Required]
        [DataMember(Name = "success")]
        public bool Success { get; internal set; }




        /// <summary>
        /// Stores each argument unchanged and does no checks of its own; originNonce goes only to
        /// the base constructor.
        /// </summary>
        public EnrollAuthenticatorResponseCommand
        (
            Guid transactionId,
            string requestTraceGroup,
            string desktopAuthenticatorKey,
            string accountKey,
            string userKey,
            Uri continueRegistrationUrl,
            bool success,
            string originNonce

        ) : base(originNonce)
        {
            this.TransactionId = transactionId;
            this.RequestTraceGroup = requestTraceGroup;
            this.DesktopAuthenticatorKey = desktopAuthenticatorKey;
            this.AccountKey = accountKey;
            this.UserKey = userKey;
            this.ContinueRegistrationUrl = continueRegistrationUrl;
            this.Success = success;


        }

        public void Validate()
        {
            return;
        }
    }

}
