using System.Runtime.Serialization;

namespace ObmeLia.SessionBridge.Messages
{
    /// <summary>
    /// One entry of a HandshakeInit's registrations; no member of it is read here.
    /// </summary>
    [DataContract]
    public class HandshakeRegistration
    {
    }

    /// <summary>
    /// One entry of a HandshakeFinished's registrations; no member of it is read here.
    /// </summary>
    [DataContract]
    public class HandshakeRegistrationConfirmation
    {
    }
}
