/*
 * Base data contract for the authenticator payloads, carrying a transaction Guid, trace group,
 * authenticator key, origin nonce and health-check identifiers under short wire names.
 */
using ObmeLia.Health.Identifiers;
using System;
using System.Runtime.Serialization;

namespace ObmeLia.DesktopAuthenticator.Models;

[DataContract]
public abstract class AuthenticatorMfaPayloadBase
{
    /// <summary>
    /// If never set, this is still serialized, as Guid.Empty.
    /// </summary>
    [DataMember(Name = "txid")]
    public Guid TransactionId { get; set; }

    [DataMember(Name = "req_trace_group")]
    public string RequestTraceGroup { get; set; }

    [DataMember(Name = "dakey")]
    public string DesktopAuthenticatorKey { get; set; }

    [DataMember(Name = "origin_nonce")]
    public string OriginNonce { get; set; }

    [DataMember(Name = "identifiers")]
    public HealthCheckIdentifiers Identifiers { get; set; }
}
