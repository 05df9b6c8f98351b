/*
 * Holds the data for an authenticator-timeout post command as a data contract: transaction id,
 * account and user keys, request trace group and an optional endpoint health service URL, plus the
 * origin nonce kept by BasePostCommand. Each property is serialized under the snake_case name in
 * its DataMember attribute. The four required members are marked both for the serializer
 * (IsRequired) and for DataAnnotations validation (Required). Internal setters mean code outside
 * the assembly sets values only through the constructor.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ObmeLia.DataAnnotations;

namespace ObmeLia.Command
{
    [DataContract]
    public class AuthenticatorTimeoutCommand : BasePostCommand, IPostCommand
    {
        /// <summary>
        /// IgnoreDataMember keeps this fixed command type out of the serialized payload.
        /// </summary>
        [IgnoreDataMember]
        public CommandType Type => CommandType.AuthenticatorTimeout;

        [DataMember(Name = "txid", IsRequired = true), Required]
        public Guid TransactionId { get; internal set; }

        [DataMember(Name = "req_trace_group", IsRequired = true), Required, ValidRequestTraceGroup]
        public string RequestTraceGroup { get; internal set; }

        [DataMember(Name = "akey", IsRequired = true), Required, ValidStandardKey]
        public string AccountKey { get; internal set; }

        [DataMember(Name = "ukey", IsRequired = true), Required, ValidStandardKey]
        public string UserKey { get; internal set; }

        /// <summary>
        /// Not marked IsRequired, so a payload without eh_serv_url leaves this null.
        /// </summary>
        [DataMember(Name = "eh_serv_url"), PriveLio]
        public Uri EndpointHealthServUrl { get; internal set; }

        /// <summary>
        /// Callers pass account key and user key before the trace group, an order that differs from
        /// the property declarations.
        /// </summary>
        public AuthenticatorTimeoutCommand(Guid transactionId,
                                           string accountKey,
                                           string userKey,
                                           string requestTraceGroup,
                                           string originNonce,
                                           Uri endpointHealthServUrl)
            : base(originNonce)
        {
            TransactionId = transactionId;
            AccountKey = accountKey;
            UserKey = userKey;
            RequestTraceGroup = requestTraceGroup;
            EndpointHealthServUrl = endpointHealthServUrl;
        }

        public void Validate()
        {
        }
    }
}
