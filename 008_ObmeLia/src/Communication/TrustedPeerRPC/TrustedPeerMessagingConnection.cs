using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Configuration;
using ObmeLia.Utilities.Services;
using static ObmeLia.StringRandomizationUtility.Randomizer;

namespace ObmeLia.Communication.TrustedPeerRPC
{
    /// <summary>
    /// Sends and receives trusted-peer messages over a stream: each message is a frame of a
    /// big-endian length prefix (<see cref="Constants.TrustedPeerMessaging.HeaderPacketLength"/> bytes)
    /// followed by the serialized message fields.
    /// </summary>
    public class TrustedPeerMessagingConnection : ITrustedPeerMessagingConnection
    {
        /// <summary>
        /// Text of the exception that tells the RPC layer the connection is lost.
        /// </summary>
        public const string TransportClosedMessage = "Channel underlying transport closed by peer. There may have been a network error, connection lost, protocol error, or other exception.";

        private readonly Stream _stream;
        private readonly ISerializeService _serializeService;
        /// <summary>
        /// This is a single-slot semaphore, so at most one frame write is in flight.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// A random 64-bit hex id, fixed for the lifetime of this connection.
        /// </summary>
        public string id { get; } = GenerateRandomUint64Hex();

        public TrustedPeerMessagingConnection(Stream stream, ISerializeService serializeService)
        {
            _stream = stream;
            _serializeService = serializeService;
        }

        public async Task<TrustedPeerMessage> Receive()
        {
            try
            {
                var header = new byte[Constants.TrustedPeerMessaging.HeaderPacketLength];
                // If the stream ends before the header is complete, ReadExactlyAsync throws
                // EndOfStreamException. That is an IOException and surfaces as
                // TransportClosedMessage.
                await _stream.ReadExactlyAsync(header, _cts.Token);
                var length = BinaryPrimitives.ReadInt32BigEndian(header);
                // A negative or oversized prefix is rejected before the body buffer is allocated,
                // so a bad header cannot force a huge allocation.
                if (length < 0 || length > Constants.TrustedPeerMessaging.MaximumMessageLengthBytes)
                {
                    throw new InvalidDataException($"Invalid trusted peer message length {length}");
                }

                // A length of 0 reads nothing and passes an empty body to the deserializer.
                var body = new byte[length];
                await _stream.ReadExactlyAsync(body, _cts.Token);
                return new TrustedPeerMessage { Contents = _serializeService.ReadObjectFromBytes<Dictionary<string, string>>(body) };
            }
            catch (Exception) when (_cts.IsCancellationRequested)
            {
                // Cancelled on this side: not a loss of the peer.
                throw new InvalidOperationException("Trusted peer messaging connection cancelled");
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is ObjectDisposedException || e is SerializationException)
            {
                // Any framing, I/O or decoding failure is reported as a lost transport, with the
                // cause kept as the inner exception.
                throw new InvalidOperationException(TransportClosedMessage, e);
            }
        }

        public async Task Send(TrustedPeerMessage message)
        {
            var body = _serializeService.WriteObjectToArray(message.Contents);
            if (body.Length > Constants.TrustedPeerMessaging.MaximumMessageLengthBytes)
            {
                throw new InvalidOperationException($"Trusted peer message of {body.Length} bytes exceeds the maximum message length");
            }

            // If HeaderPacketLength is 4, a 10-byte body gives a 14-byte frame. The prefix counts
            // only the body.
            var frame = new byte[Constants.TrustedPeerMessaging.HeaderPacketLength + body.Length];
            BinaryPrimitives.WriteInt32BigEndian(frame, body.Length);
            body.CopyTo(frame, Constants.TrustedPeerMessaging.HeaderPacketLength);

            // One frame at a time, so concurrent replies do not interleave.
            await _sendLock.WaitAsync();
            try
            {
                await _stream.WriteAsync(frame, _cts.Token);
                // The flush happens inside the lock, so the whole frame is handed on before the
                // next sender writes.
                await _stream.FlushAsync(_cts.Token);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        public virtual void Cancel()
        {
            // Cancel comes before Dispose so that reads failing on the disposed stream hit the
            // cancellation filter, not the transport-closed one.
            _cts.Cancel();
            _stream.Dispose();
        }
    }
}
