using System;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Handlers;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;

namespace ObmeLia.Communication.Rpc
{
    /// <summary>
    /// This is an implementation of IRpcConnection that shortcuts IPC communication
    /// in the service and delegates directly to the RpcHandler. It should only be
    /// used for testing communication or for implementing MFA for macos during 
    /// development while the command channel over IPC is under development.
    /// </summary>
    public class ShimmedRpcClientConnection<TRequest, TResponse> : IRpcConnection
        where TRequest : class
        where TResponse : class, IRpcResponse
    {
        private TRequest _request = null;
        private readonly IRpcHandler _handler;

        public ShimmedRpcClientConnection(IRpcHandler handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// In-process calls carry no pipe client, so no connecting user is known.
        /// </summary>
        public string ConnectingUserSid => "";

        public void Dispose()
        {
            // nop
        }

        /// <summary>
        /// Only stores the request. No handler runs until Receive is called, so a caller must Send
        /// before Receive.
        /// </summary>
        public Task Send<T>(T message)
            where T : class
        {
            if (message is TRequest request)
            {
                _request = request;
                return Task.CompletedTask;
            }
            else
            {
                throw new InvalidOperationException("Error: Client.Send() was called with unexpected parameter");
            }
        }

        /// <summary>
        /// Each call builds a fresh server connection around the last stored request and runs the
        /// handler in-process. If Send was never called, the handler receives a null request.
        /// </summary>
        public async Task<T> Receive<T>()
            where T : class
        {
            // This is an exact type match, so asking for a base type or interface of TResponse is
            // rejected.
            if (typeof(T) != typeof(TResponse))
            {
                throw new InvalidOperationException("Error: Client.Receive() was called with unexpected parameter");
            }

            var serverConnection = new ShimmedRpcServerConnection<TRequest, TResponse>(_request);

            await _handler.Handle(serverConnection);
            return serverConnection.GetResponse() as T;
        }
    }
}
