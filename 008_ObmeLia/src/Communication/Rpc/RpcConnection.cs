using ObmeLia.Command;
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Configuration;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using System;
using System.Text;
using System.Threading.Tasks;

namespace ObmeLia.Communication.Rpc
{
    /// <summary>
    /// Sends and receives messages asynchronously so the server thread is not blocked while a request is in flight.
    /// </summary>
    public class RpcConnection : IRpcConnection, IDisposable
    {
        internal static ILog _logger = LogManager.GetLogger<RpcConnection>();
        private readonly INamedPipeConnection Connection;
        private readonly ISerializeService SerializeService;
        private readonly string _connectingUserSid = "";

        public RpcConnection(INamedPipeConnection connection, ISerializeService serializeService)
        {
            Connection = connection;
            SerializeService = serializeService;
        }

        public RpcConnection(INamedPipeConnection connection, ISerializeService serializeService, string connectingUserSid) : this(connection, serializeService)
        {
            // A null SID is stored as empty so ConnectingUserSid never returns null; the
            // two-argument constructor also leaves it empty.
            _connectingUserSid = connectingUserSid ?? "";
        }

        /// <summary>
        /// Serializes the message and writes it to the connection asynchronously.
        /// </summary>
        public async Task Send<T>(T message) where T : class
        {
            // Serialized as UTF-8 text so the receiving side can decode it with the same encoding
            // in Receive.
            var bytes = Encoding.UTF8.GetBytes(SerializeService.WriteObjectToString(message));
            await Connection.WriteAsync(bytes);
        }

        /// <summary>
        /// Reads a message from the connection asynchronously and deserializes it.
        /// </summary>
        public async Task<T> Receive<T>() where T : class
        {
            var encoding = Encoding.UTF8;

            // Reads at most 16384 per call, so one message is assumed to fit in a single read; the
            // read result is re-encoded as UTF-8 bytes because the deserializer takes bytes.
            var receiveData = await Connection.ReadAsync(Constants.NamedPipes.ReadBufferSize);
            byte[] stringToByte = encoding.GetBytes(receiveData);
            T result = SerializeService.ReadObjectFromBytes<T>(stringToByte);

            // Fail safe: make sure the incoming command is valid before it is handled.
            CommandParser.AssertCommandValid(result);
            return result;
        }

        public string ConnectingUserSid => _connectingUserSid;

        #region IDisposable Support

        private bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
            // Nothing is left for a finalizer to clean up once the connection has been released.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guards against disposing the pipe twice when Dispose is called repeatedly.
            if (!disposedValue)
            {
                // The connection is a managed object, so it is released only on an explicit
                // Dispose, not from a finalizer.
                if (disposing)
                {
                    Connection.Dispose();
                }

                disposedValue = true;
            }
        }

        #endregion
    }
}
