using System;
using System.Threading.Tasks;

namespace ObmeLia.Communication.Rpc
{
    public interface IRpcConnection : IDisposable
    {
        /// <summary>
        /// Send a message to the other end of connection
        /// </summary>
        /// <typeparam name="T">The type of model to send</typeparam>
        /// <param name="message">An object to serialize and send</param>
        /// <returns>A task that completes when message is sent</returns>
        Task Send<T>(T message) where T : class;

        /// <summary>
        /// Receive a message
        /// </summary>
        /// <typeparam name="T">The type of model to receive</typeparam>
        /// <returns>A task that completes when message is received</returns>
        Task<T> Receive<T>() where T : class;

        /// <summary>
        /// SID of the user whose process connected; empty when unknown.
        /// </summary>
        string ConnectingUserSid { get; }
    }
}
