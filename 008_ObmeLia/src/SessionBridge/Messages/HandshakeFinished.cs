/*
 * Reports a finished handshake for a session as a data contract carrying registration
 * confirmations; building one in code gives it a new message id and UTC timestamp.
 */
using System;
using System.Runtime.Serialization;

namespace ObmeLia.SessionBridge.Messages
{
    [DataContract]
    public class HandshakeFinished : ISessionBridgeMessage
    {
        [DataMember(Name = "session_id", IsRequired = true)]
        public Guid SessionId { get; set; }
        [DataMember(Name = "message_id", IsRequired = true)]
        public Guid MessageId { get; set; } = Guid.NewGuid();
        [DataMember(Name = "timestamp", IsRequired = true)]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        [DataMember(Name = "registrations", IsRequired = true)]
        public HandshakeRegistrationConfirmation[] Registrations { get; set; }

        public override string ToString()
        {
            // Prints the number of confirmations, or "null" when the array is unset, so the text
            // stays short however many there are.
            return $"HandshakeFinished (SessionId={SessionId}, MessageId={MessageId}, Registrations={Registrations?.Length.ToString() ?? "null"})";
        }
    }
}
