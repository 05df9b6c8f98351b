using System;
using System.Buffers.Binary;
using System.Linq;

namespace ObmeLia.SessionBridge.Messages
{
    /// <summary>
    /// Protocol header for SessionBridge messages
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct SessionBridgeMessageHeader
    {
        /// <summary>
        /// Protocol identifier - must be 0x4450 ("DP")
        /// </summary>
        public ushort ProtocolId;

        /// <summary>
        /// Protocol version - must be 0x0001
        /// </summary>
        public ushort Version;

        /// <summary>
        /// Message type identifier
        /// </summary>
        public uint MessageType;

        /// <summary>
        /// Payload length in bytes (UTF-8 encoded)
        /// </summary>
        public uint PayloadLength;

        /// <summary>
        /// Message sequence number for request tracking
        /// </summary>
        public uint SequenceNumber;

        /// <summary>
        /// Fixed protocol identifier "DP"
        /// </summary>
        public const ushort PROTOCOL_ID = 0x4450;      // "DP"

        /// <summary>
        /// Current protocol version
        /// </summary>
        public const ushort PROTOCOL_VERSION = 0x0001;

        /// <summary>
        /// Size of the header structure in bytes
        /// </summary>
        public const int SIZE = 16;

        /// <summary>
        /// Creates a new header with default values
        /// </summary>
        public static SessionBridgeMessageHeader Create(uint messageType, uint payloadLength, uint sequenceNumber)
        {
            // Only this factory stamps the fixed protocol id and version, so headers built here
            // always pass IsValid; a default struct has both fields zero and fails it.
            return new SessionBridgeMessageHeader
            {
                ProtocolId = PROTOCOL_ID,
                Version = PROTOCOL_VERSION,
                MessageType = messageType,
                PayloadLength = payloadLength,
                SequenceNumber = sequenceNumber
            };
        }

        /// <summary>
        /// Writes the header to a byte buffer using big-endian encoding
        /// </summary>
        public void WriteTo(byte[] buffer, int offset = 0)
        {
            // The check uses buffer.Length minus offset, so a negative offset is not rejected
            // here; the span calls below throw instead.
            if (buffer.Length - offset < SIZE)
                throw new ArgumentException($"Buffer too small: need {SIZE} bytes, have {buffer.Length - offset}");

            // Fields go out big-endian at fixed offsets 0, 2, 4, 8 and 12, regardless of Pack or
            // the machine's byte order. A type of 5 with length 300 becomes bytes 00 00 00 05 then
            // 00 00 01 2C.
            BinaryPrimitives.WriteUInt16BigEndian(buffer.AsSpan(offset), ProtocolId);
            BinaryPrimitives.WriteUInt16BigEndian(buffer.AsSpan(offset + 2), Version);
            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(offset + 4), MessageType);
            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(offset + 8), PayloadLength);
            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(offset + 12), SequenceNumber);
        }

        /// <summary>
        /// Reads a header from a byte buffer using big-endian decoding
        /// </summary>
        public static SessionBridgeMessageHeader ReadFrom(byte[] buffer, int offset = 0)
        {
            // Callers must have at least SIZE bytes from offset; the payload that follows is not
            // read or checked here.
            if (buffer.Length - offset < SIZE)
                throw new ArgumentException($"Buffer too small: need {SIZE} bytes, have {buffer.Length - offset}");

            // Offsets and widths must match WriteTo exactly, or the two ends of the channel will
            // misread each other.
            return new SessionBridgeMessageHeader
            {
                ProtocolId = BinaryPrimitives.ReadUInt16BigEndian(buffer.AsSpan(offset)),
                Version = BinaryPrimitives.ReadUInt16BigEndian(buffer.AsSpan(offset + 2)),
                MessageType = BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan(offset + 4)),
                PayloadLength = BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan(offset + 8)),
                SequenceNumber = BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan(offset + 12))
            };
        }

        /// <summary>
        /// Validates the header for protocol compliance
        /// </summary>
        public bool IsValid()
        {
            // Only the id and version are checked; MessageType, PayloadLength and SequenceNumber
            // are accepted as they stand.
            return ProtocolId == PROTOCOL_ID && Version == PROTOCOL_VERSION;
        }

        /// <summary>
        /// String representation for debugging
        /// </summary>
        public override string ToString()
        {
            return $"Header[ProtocolId=0x{ProtocolId:X4}, Version=0x{Version:X4}, Type={MessageType}, Length={PayloadLength}, Seq={SequenceNumber}]";
        }
    }


    /// <summary>
    /// Turns protocol messages into bytes through the supplied serialize service and back, choosing
    /// the concrete type from the header's message type.
    /// </summary>
    public class SessionBridgeMessageSerializer : ISessionBridgeMessageSerializer
    {
        private readonly ObmeLia.Utilities.Services.ISerializeService _serializeService;

        public SessionBridgeMessageSerializer(ObmeLia.Utilities.Services.ISerializeService serializeService)
        {
            _serializeService = serializeService ?? throw new ArgumentNullException(nameof(serializeService));
        }

        public byte[] Serialize(ISessionBridgeMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            return _serializeService.WriteObjectToArray(message);
        }

        /// <summary>
        /// The message type picks the target class, so a type missing from this switch fails even
        /// when its JSON is well formed. jsonBytes is passed on without a null check.
        /// </summary>
        public ISessionBridgeMessage Deserialize(SessionBridgeMessageType messageType, byte[] jsonBytes)
        {
            return messageType switch
            {
                SessionBridgeMessageType.HandshakeInit => _serializeService.ReadObjectFromBytes<HandshakeInit>(jsonBytes),
                SessionBridgeMessageType.HandshakeResponse => _serializeService.ReadObjectFromBytes<HandshakeResponse>(jsonBytes),
                SessionBridgeMessageType.HandshakeFinished => _serializeService.ReadObjectFromBytes<HandshakeFinished>(jsonBytes),
                SessionBridgeMessageType.HandshakeAck => _serializeService.ReadObjectFromBytes<HandshakeAck>(jsonBytes),
                SessionBridgeMessageType.HandshakeError => _serializeService.ReadObjectFromBytes<HandshakeError>(jsonBytes),
                SessionBridgeMessageType.HealthReportRequest => _serializeService.ReadObjectFromBytes<HealthReportRequest>(jsonBytes),
                SessionBridgeMessageType.HealthReportResponse => _serializeService.ReadObjectFromBytes<HealthReportResponse>(jsonBytes),
                _ => throw new Exception($"Unsupported message type: {messageType}")
            };
        }
    }
}
