using System.IO;
using System.Net;
using System.Net.Sockets;
using ObmeLia.Communication.TrustedPeerRPC;
using ObmeLia.Communication.TrustedPeerRPC.Handlers;
using ObmeLia.Communication.TrustedPeerRPC.TrustedPeerMessagingTCP;
using ObmeLia.Utilities.Services;
using Polly;
using Broker = TrustedPeerMessageBrokerService.TrustedPeerMessageBrokerService;
using Handlers = System.Collections.Generic.Dictionary<string, System.Func<ObmeLia.Communication.TrustedPeerRPC.TrustedPeerMessage, System.Threading.Tasks.Task<ObmeLia.Communication.TrustedPeerRPC.TrustedPeerMessage>>>;

namespace Security.Windows.Tests.SmallPrograms;

/// <summary>
/// The broker over loopback TCP on free ports: a stand-in Secure Client and Device Health App
/// connect to its two listeners.
/// </summary>
public class TrustedPeerBrokerTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    private readonly SerializeService _serializer = new SerializeService();

    [Fact]
    public async Task RelaysRegisterAndTriggerToTheHealthAppAndRefusesUnknownMethods()
    {
        var secureClientEndpoint = new TrustedPeerEndpointNameTCP(FreePort(), _serializer);
        var healthAppEndpoint = new TrustedPeerEndpointNameTCP(FreePort(), _serializer);
        // IOExceptions are retried three times, 200 ms apart.
        var broker = new Broker(secureClientEndpoint, healthAppEndpoint, Policy.Handle<IOException>().WaitAndRetryAsync(3, _ => TimeSpan.FromMilliseconds(200)));
        broker.Start();
        try
        {
            var activated = new TaskCompletionSource();
            var deactivated = new TaskCompletionSource();
            // The secure client connects first, so it can receive the activation notice once the
            // health app connects.
            var secureClient = await ConnectSecureClient(secureClientEndpoint, activated, deactivated);

            var received = new List<TrustedPeerMessage>();
            var healthApp = await new TrustedPeerRPCFactory().TrustedPeerRPCConnect(healthAppEndpoint, new Handlers
            {
                { "DHA.SSE.Register", m => { received.Add(m); return Task.FromResult(new TrustedPeerMessage("")); } },
                { "DHA.SSE.Trigger", m => { received.Add(m); return Task.FromResult(new TrustedPeerMessage("ReportingFailure")); } },
                { "DHA.SSE.Ping", new SsePingHandler(_serializer).Handle },
            });
            // No calls are made until the broker has told the secure client that the health app is
            // connected.
            await activated.Task.WaitAsync(Wait);

            var register = await secureClient.Call("DHA.SSE.Register", Message(("jwt", "token"), ("enrollKey", "key.pem"), ("keyType", "ec")));
            var trigger = await secureClient.Call("DHA.SSE.Trigger", Message(("orgId", "7")));
            // The health app has no handler for this method, and the broker answers InvalidMethod.
            var unknown = await secureClient.Call("DHA.SSE.Unknown", new TrustedPeerMessage());

            // The health app's empty reply comes back as an empty result, not as a missing one.
            Assert.Equal("", register.Contents["result"]);
            Assert.Equal("ReportingFailure", trigger.Contents["result"]);
            Assert.Equal("InvalidMethod", unknown.Contents["result"]);
            // The calls are awaited one after another, so register is always received first.
            Assert.Equal(new[] { "token", "7" }, new[] { received[0].Contents["jwt"], received[1].Contents["orgId"] });
            Assert.True(await broker.CheckHealthAppConnectionAsync());

            // Ending the health app's connection must make the broker send HealthAppDeactivated.
            healthApp.Cancel();
            await deactivated.Task.WaitAsync(Wait);
            secureClient.Cancel();
        }
        finally
        {
            // The broker is stopped even when an assertion fails, so its listeners free their
            // ports.
            broker.Stop();
        }
    }

    [Fact]
    public async Task ABadFrameFromTheHealthAppEndsItsConnectionAsLost()
    {
        var secureClientEndpoint = new TrustedPeerEndpointNameTCP(FreePort(), _serializer);
        var healthAppPort = FreePort();
        // Here an IOException is retried only once.
        var broker = new Broker(secureClientEndpoint, new TrustedPeerEndpointNameTCP(healthAppPort, _serializer), Policy.Handle<IOException>().RetryAsync());
        broker.Start();
        try
        {
            var activated = new TaskCompletionSource();
            var deactivated = new TaskCompletionSource();
            var secureClient = await ConnectSecureClient(secureClientEndpoint, activated, deactivated);
            using var healthApp = new TcpClient();
            await healthApp.ConnectAsync(IPAddress.Loopback, healthAppPort);
            await activated.Task.WaitAsync(Wait);

            // A length prefix of -1.
            await healthApp.GetStream().WriteAsync(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF });

            // The bad frame must end the health app's connection, which the broker reports as a
            // deactivation.
            await deactivated.Task.WaitAsync(Wait);
            secureClient.Cancel();
        }
        finally
        {
            broker.Stop();
        }
    }

    private static Task<TrustedPeerRPCConnection> ConnectSecureClient(TrustedPeerEndpointNameTCP endpoint, TaskCompletionSource activated, TaskCompletionSource deactivated)
    {
        return new TrustedPeerRPCFactory().TrustedPeerRPCConnect(endpoint, new Handlers
        {
            { "MSB.SSE.HealthAppActivated", _ => { activated.TrySetResult(); return Task.FromResult(new TrustedPeerMessage()); } },
            { "MSB.SSE.HealthAppDeactivated", _ => { deactivated.TrySetResult(); return Task.FromResult(new TrustedPeerMessage()); } },
        });
    }

    private static TrustedPeerMessage Message(params (string Key, string Value)[] fields)
    {
        return new TrustedPeerMessage { Contents = fields.ToDictionary(f => f.Key, f => f.Value) };
    }

    private static int FreePort()
    {
        // Port 0 makes the OS pick a free loopback port; the listener is stopped so the broker can
        // bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
