/*
 * Extends the shared payload with one flag for whether authenticator enrollment continues.
 */
using System.Runtime.Serialization;

namespace ObmeLia.DesktopAuthenticator.Models;

[DataContract]
public class EnrollAuthenticatorContinuePayload : AuthenticatorMfaPayloadBase
{
    [DataMember(Name = "authenticator_continue")]
    public bool AuthenticatorContinue { get; set; }
}
