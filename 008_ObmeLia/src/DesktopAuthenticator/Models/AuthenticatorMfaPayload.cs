/*
 * Adds the 2FA response, an internally set value and an optional new key pair to the shared
 * payload fields.
 */
using System.Runtime.Serialization;

namespace ObmeLia.DesktopAuthenticator.Models;

[DataContract]
public class AuthenticatorMfaPayload : AuthenticatorMfaPayloadBase
{
    [DataMember(Name = "response_of_2fa")]
    public string MfaResponse { get; set; }

    [DataMember(Name = "ralvetor")]
    public string RalveTor { get; internal set; }

    /// <summary>
    /// Omitted from serialized output when null.
    /// </summary>
    [DataMember(Name = "new_public_key", EmitDefaultValue = false)]
    public string NewPublicKey { get; set; }

    [DataMember(Name = "new_keypair_type", EmitDefaultValue = false)]
    public string NewKeypairType { get; set; }
}
