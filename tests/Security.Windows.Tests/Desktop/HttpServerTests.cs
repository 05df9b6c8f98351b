using System.Net;
using System.Net.Sockets;
using System.Text;
using LanteLor;
using ObmeLia.Command;
using ObmeLia.Communication;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Utilities;
using ObmeLia.Web;

namespace Security.Windows.Tests.Desktop;

public class HttpServerTests
{
    private const string AllowedOrigin = "https://login.authportal.example";

    private static (HttpServer Server, HttpClient Client, Fake<IUriHandler> UriHandler) Start()
    {
        var (uriHandler, fake) = Fake<IUriHandler>.Create((method, args) => Task.FromResult(true));
        // Port 0 lets the system pick a free port; the listener is stopped so the server can bind
        // that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var server = new HttpServer(uriHandler, "http://127.0.0.1", new List<int> { port }, null, null, null, null);
        server.Start();
        return (server, new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") }, fake);
    }

    private static HttpRequestMessage Request(HttpMethod method, string path, string origin, string json = null)
    {
        var request = new HttpRequestMessage(method, path);
        request.Headers.Add("Origin", origin);
        if (json != null)
        {
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        }
        return request;
    }

    [Fact]
    public async Task RoutesPassTheirOriginCheckBeforeTheHandler()
    {
        var (server, client, uriHandler) = Start();
        try
        {
            // Only this request passes the origin check, so it must be the single call the handler
            // sees.
            var handled = await client.SendAsync(Request(HttpMethod.Get, "status?eh_status_url=x", AllowedOrigin));
            var foreign = await client.SendAsync(Request(HttpMethod.Get, "status?eh_status_url=x", "https://attacker.test"));
            var unknown = await client.SendAsync(Request(HttpMethod.Get, "nothing", AllowedOrigin));

            Assert.Equal(HttpStatusCode.NoContent, handled.StatusCode);
            // The allowed origin is echoed back in Access-Control-Allow-Origin on a 204.
            Assert.Equal(AllowedOrigin, handled.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Equal(HttpStatusCode.Forbidden, foreign.StatusCode);
            // An unknown path gives 404 and never reaches the handler.
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
            Assert.Equal("/status", ((Uri)Assert.Single(uriHandler.Calls).Args[0]).AbsolutePath);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public async Task PostedCommandReachesTheAppAfterTheSharedChecksReadItsBody()
    {
        var (server, client, uriHandler) = Start();
        var (nonceValidation, validations) = Fake<IOriginNonceValidationService>.Create((method, args) => Task.FromResult(true));
        // The enforcements are added after Start, and the nonce check must still run for the
        // request below.
        server.Enforcements[RouteOption.RateLimited] = new RateLimitEnforcement(new DateTimeProvider());
        server.Enforcements[RouteOption.OriginNonce] = new OriginNonceEnforcement(nonceValidation);
        var nonce = new string('n', 40);
        var json = $"{{\"txid\":\"{Guid.NewGuid()}\",\"req_trace_group\":\"trace\",\"akey\":\"DIAAAAAAAAAAAAAAAAAA\"," +
                   $"\"ukey\":\"DUAAAAAAAAAAAAAAAAAA\",\"eh_serv_url\":\"https://dl.svc-vendor.example/frame\",\"origin_nonce\":\"{nonce}\"}}";
        try
        {
            var response = await client.SendAsync(Request(HttpMethod.Post, CommandParser.AuthenticatorTimeoutAction, AllowedOrigin, json));

            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            // The nonce validator receives origin_nonce from the body, and the handler still gets
            // the parsed command, so the body survives being read by the checks.
            Assert.Equal(nonce, Assert.Single(validations.Calls).Args[0]);
            var command = Assert.IsType<AuthenticatorTimeoutCommand>(Assert.Single(uriHandler.Calls).Args[0]);
            Assert.Equal("DUAAAAAAAAAAAAAAAAAA", command.UserKey);
        }
        finally
        {
            server.Stop();
        }
    }
}
