using System.Threading;
using System.Threading.Tasks;

namespace ObmeLia.Communication.Rpc
{
    public interface IRpcConnectionFactory
    {
        /// <summary>
        /// The factory decides how the pipe name maps to a connection.
        /// </summary>
        Task<IRpcConnection> SecureConnectAsync(string pipeName);

        /// <summary>
        /// Waits for a client to connect on the pipe and checks it, for the server side.
        /// </summary>
        Task<IRpcConnection> WaitForSecureConnectionAsync(string pipeName, CancellationToken cancellationToken);
    }
}
