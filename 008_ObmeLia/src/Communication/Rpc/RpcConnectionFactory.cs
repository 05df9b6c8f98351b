/*
 * Wraps named-pipe connections as RPC connections on both ends: the client side connects to a
 * named pipe through the injected retry policy, and the server side waits for an incoming client.
 * Both paths pair the pipe connection with the shared serializer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Utilities.Services;
using Polly;
using Polly.Retry;

namespace ObmeLia.Communication.Rpc;

public class RpcConnectionFactory : IRpcConnectionFactory
{
    private readonly INamedPipeService _namedPipeService;
    private readonly ISerializeService _serializeService;
    private readonly AsyncRetryPolicy _getConnectionRetryPolicy;

    public RpcConnectionFactory(INamedPipeService namedPipeService, ISerializeService serializeService, AsyncRetryPolicy getConnectionRetryPolicy)
    {
        _namedPipeService = namedPipeService;
        _serializeService = serializeService;
        _getConnectionRetryPolicy = getConnectionRetryPolicy;
    }

    public async Task<IRpcConnection> SecureConnectAsync(string pipeName)
    {
        // The whole connect call is re-run by the Polly policy; if it gives up, the final
        // exception propagates and no RpcConnection is built.
        var result = await _getConnectionRetryPolicy.ExecuteAsync(() => _namedPipeService.SecureConnectAsync(pipeName));
        return new RpcConnection(result, _serializeService);
    }

    public async Task<IRpcConnection> WaitForSecureConnectionAsync(string pipeName, CancellationToken cancellationToken)
    {
        // No retry here; cancellation goes straight to the pipe service.
        var result = await _namedPipeService.WaitForSecureConnectionAsync(pipeName, cancellationToken);
        // Only the server-side connection receives the connecting user's SID.
        return new RpcConnection(result, _serializeService, result.ConnectingUserSid);
    }
}
