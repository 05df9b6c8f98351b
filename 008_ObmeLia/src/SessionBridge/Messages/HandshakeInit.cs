/*
 * Opens a handshake for a session as a data contract that carries a nonce string and the requested
 * registrations; the message id and UTC timestamp are set at construction, while the session id,
 * nonce and registrations come from the sender.
 */
using System;
using System.Runtime.Serialization;

namespace ObmeLia.SessionBridge.Messages
{
    [DataContract]
    public class HandshakeInit : ISessionBridgeMessage
    {
        [DataMember(Name = "session_id", IsRequired = true)]
        public Guid SessionId { get; set; }
        [DataMember(Name = "message_id", IsRequired = true)]
        public Guid MessageId { get; set; } = Guid.NewGuid();
        [DataMember(Name = "timestamp", IsRequired = true)]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        [DataMember(Name = "nonce", IsRequired = true)]
        public string Nonce { get; set; }
        [DataMember(Name = "registrations", IsRequired = true)]
        public HandshakeRegistration[] Registrations { get; set; }

        public override string ToString()
        {
            // The nonce and timestamp are left out, and registrations appear only as a count.
            return $"HandshakeInit (SessionId={SessionId}, MessageId={MessageId}, " +
                   $"Registrations={Registrations?.Length.ToString() ?? "null"})";
        }
    }
}
