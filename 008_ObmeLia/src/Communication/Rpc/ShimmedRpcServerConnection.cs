using System;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;

namespace ObmeLia.Communication.Rpc
{
    /// <summary>
    /// This is an implementation of IRpcConnection that shortcuts IPC communication
    /// in the service and delegates directly to the RpcHandler. It should only be
    /// used for testing communication or for implementing MFA for macos during 
    /// development while the command channel over IPC is under development.
    /// </summary>
    public class ShimmedRpcServerConnection<TRequest, TResponse> : IRpcConnection
        where TRequest : class
        where TResponse : class, IRpcResponse
    {
        private readonly TRequest _request;
        private TResponse _response = null;

        /// <summary>
        /// Holds one request and at most one response. Each instance serves a single exchange.
        /// </summary>
        public ShimmedRpcServerConnection(TRequest request)
        {
            _request = request;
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
        /// A later Send overwrites an earlier response. Only the last one reaches GetResponse.
        /// </summary>
        public Task Send<T>(T message)
            where T : class
        {
            if (message is TResponse response)
            {
                _response = response;
                return Task.CompletedTask;
            }
            else
            {
                throw new InvalidOperationException("Error: Server.Send() was called with unexpected parameter");
            }
        }

        public Task<T> Receive<T>()
            where T : class
        {
            // Uses an "is" test, so T may be TRequest or any base type of it. A null request
            // always throws here.
            if (_request is T request)
            {
                return Task.FromResult(request);
            }
            else
            {
                throw new InvalidOperationException("Error: Server.Receive() was called with unexpected parameter");
            }
        }

        /// <summary>
        /// Throws if the handler finished without sending anything, so a silent handler fails
        /// loudly for the client.
        /// </summary>
        public TResponse GetResponse()
        {
            if (_response == null)
            {
                throw new InvalidOperationException("No response was sent on the connection");
            }
            return _response;
        }
    }
}
