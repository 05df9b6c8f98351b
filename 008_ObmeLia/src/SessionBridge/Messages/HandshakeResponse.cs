using System;
using System.Runtime.Serialization;

namespace ObmeLia.SessionBridge.Messages
{
    /// <summary>
    /// All members are required. Reading JSON that lacks session_id, message_id or timestamp
    /// throws.
    /// </summary>
    [DataContract]
    public class HandshakeResponse : ISessionBridgeMessage
    {
        [DataMember(Name = "session_id", IsRequired = true)]
        public Guid SessionId { get; set; }
        [DataMember(Name = "message_id", IsRequired = true)]
        public Guid MessageId { get; set; } = Guid.NewGuid();
        [DataMember(Name = "timestamp", IsRequired = true)]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        public override string ToString()
        {
            return $"HandshakeResponse (SessionId={SessionId}, MessageId={MessageId})";
        }
    }

    /// <summary>
    /// Same wire shape as HandshakeResponse. Only the declared type tells the two apart.
    /// </summary>
    [DataContract]
    public class HandshakeAck : ISessionBridgeMessage
    {
        [DataMember(Name = "session_id", IsRequired = true)]
        public Guid SessionId { get; set; }
        [DataMember(Name = "message_id", IsRequired = true)]
        public Guid MessageId { get; set; } = Guid.NewGuid();
        [DataMember(Name = "timestamp", IsRequired = true)]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        public override string ToString()
        {
            return $"HandshakeAck (SessionId={SessionId}, MessageId={MessageId})";
        }
    }
}
