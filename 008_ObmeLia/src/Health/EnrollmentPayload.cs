/*
 * Extends the health-check data with three enrollment fields: a public key, an endpoint key and a
 * secure payload, serialized under the wire names public_key, epkey and secure_payload. Each
 * constructor hands the transaction id and browser details to a base constructor, then sets the
 * three fields from its arguments.
 */
using System.Runtime.Serialization;
namespace ObmeLia.Health
{
  [DataContract]
  public class EnrollmentPayload : HealthCheckData
  {
    [DataMember(Name = "public_key")]
    public string PublicKey { get; set; }
    [DataMember(Name = "epkey")]
    public string EndpointKey { get; set; }
    [DataMember(Name = "secure_payload")]
    public SecurePayload SecurePayload { get; set; }
    /// <summary>
    /// Browser details default to null, so a caller can pass just the transaction id, keys and
    /// payload; the two trailing nulls fill the base constructor's last two parameters.
    /// </summary>
    public EnrollmentPayload(string transactionId,
                             string publicKey,
                             string epkey,
                             SecurePayload securePayload,
                             string browserLabel = null,
                             string browserVersion = null,
                             string browserProcessName = null)
    : base(transactionId, browserLabel, browserVersion, browserProcessName, null, null)
    {
      PublicKey = publicKey;
      EndpointKey = epkey;
      SecurePayload = securePayload;
    }
    /// <summary>
    /// Passes other to the base constructor in place of those two trailing nulls, and every browser
    /// argument must be given explicitly.
    /// </summary>
    public EnrollmentPayload(string transactionId,
                             string publicKey,
                             string epkey,
                             SecurePayload securePayload,
                             string browserLabel,
                             string browserVersion,
                             string browserProcessName,
                             IHealthCheckData other)
    : base(transactionId, browserLabel, browserVersion, browserProcessName, other)
    {
      PublicKey = publicKey;
      EndpointKey = epkey;
      SecurePayload = securePayload;
    }
    /// <summary>
    /// An argument whose static type is EnrollmentPayload binds to this overload, and its body
    /// matches the IHealthCheckData overload's.
    /// </summary>
    public EnrollmentPayload(string transactionId,
                             string publicKey,
                             string epkey,
                             SecurePayload securePayload,
                             string browserLabel,
                             string browserVersion,
                             string browserProcessName,
                             EnrollmentPayload other)
    : base(transactionId, browserLabel, browserVersion, browserProcessName, other)
    {
      PublicKey = publicKey;
      EndpointKey = epkey;
      SecurePayload = securePayload;
    }
  }
}
