/*
 * Holds the desktop authenticator's signature and its biometric signature as strings; both keys
 * are written even when null.
 */
using System.Runtime.Serialization;

namespace ObmeLia.DesktopAuthenticator.Models;

[DataContract]
public class DesktopAuthenticatorSecurePayloadSignatures
{
    [DataMember(Name = "desk_auth_signature")]
    public string DesktopAuthenticatorSignature { get; set; }

    [DataMember(Name = "desk_auth_biometric_signature")]
    public string DesktopAuthenticatorBiometricSignature { get; set; }
}
