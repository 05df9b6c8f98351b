/*
 * Describes a failed handshake as a data contract with snake_case member names; construction
 * stamps a fresh message id and the UTC time, leaving the session id and error code to the sender.
 */
using System;
using System.Runtime.Serialization;

namespace ObmeLia.SessionBridge.Messages
{
    [DataContract]
    public class HandshakeError : ISessionBridgeMessage
    {
        [DataMember(Name = "session_id", IsRequired = true)]
        public Guid SessionId { get; set; }
        [DataMember(Name = "message_id", IsRequired = true)]
        public Guid MessageId { get; set; } = Guid.NewGuid();
        [DataMember(Name = "timestamp", IsRequired = true)]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        [DataMember(Name = "error_code", IsRequired = true)]
        public string ErrorCode { get; set; }
        /// <summary>
        /// Optional: when this is null it is left out of the serialized output instead of being
        /// written.
        /// </summary>
        [DataMember(Name = "error_message", EmitDefaultValue = false)]
        public string ErrorMessage { get; set; }

        public override string ToString()
        {
            return $"HandshakeError (SessionId={SessionId}, MessageId={MessageId}, ErrorCode={ErrorCode}, ErrorMessage={ErrorMessage})";
        }
    }
}
