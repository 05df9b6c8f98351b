using System.Threading.Tasks;

namespace ObmeLia.Communication.Rpc
{
    public interface IRpcConnectionFactory
    {
        /// <summary>
        /// The factory decides how the pipe name maps to a connection.
        /// </summary>
        Task<IRpcConnection> SecureConnectAsync(string pipeName);
    }
}
