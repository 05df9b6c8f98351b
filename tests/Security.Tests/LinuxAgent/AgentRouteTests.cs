using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Security.Tests.LinuxAgent;

/// <summary>
/// Shares the LinuxAgent collection, so these tests use one agent and never run in parallel with
/// AgentJobTests.
/// </summary>
[Collection("LinuxAgent")]
public class AgentRouteTests(AgentFixture agent)
{
    /// <summary>
    /// Keys are 20 upper-case characters, because /register refuses a lowercase akey.
    /// </summary>
    private const string AKey = "DIAAAAAAAAAAAAAAAAAA";
    private const string UKey = "DUAAAAAAAAAAAAAAAAAA";
    private const string CompKey = "DCAAAAAAAAAAAAAAAAAA";

    /// <summary>
    /// origin defaults to the accepted one, and null leaves the Origin header out.
    /// </summary>
    private Task<HttpResponseMessage> Send(HttpMethod method, string path, string origin = AgentFixture.AcceptedOrigin,
        string json = null, string contentType = "application/json")
    {
        var request = new HttpRequestMessage(method, path);
        if (origin != null)
        {
            request.Headers.Add("Origin", origin);
        }
        if (json != null)
        {
            request.Content = new StringContent(json, Encoding.UTF8, contentType);
        }
        return agent.Client.SendAsync(request);
    }

    [Fact]
    public async Task AliveAnswersAnAcceptedOriginWithCorsHeadersAndRefusesAnyOther()
    {
        var preflight = await Send(HttpMethod.Options, "/alive");
        var alive = await Send(HttpMethod.Get, "/alive");

        Assert.Equal(HttpStatusCode.NoContent, preflight.StatusCode);
        Assert.Equal(AgentFixture.AcceptedOrigin, preflight.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Equal("GET, POST, OPTIONS", preflight.Headers.GetValues("Access-Control-Allow-Methods").Single());
        Assert.Equal(HttpStatusCode.NoContent, alive.StatusCode);
        // Any other origin gets 403, and a request with no Origin is refused as well.
        Assert.Equal(HttpStatusCode.Forbidden, (await Send(HttpMethod.Get, "/alive", "https://acme.authportal.example.attacker.test")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await Send(HttpMethod.Options, "/report", origin: null)).StatusCode);
    }

    [Fact]
    public async Task GetReportIsAcceptedAtOnceThenAnUnsignedHealthCheckIsPosted()
    {
        var txid = Guid.NewGuid().ToString();
        var serviceUrl = AgentFixture.ServiceUrl("get-report");

        // The 204 comes back before the report is posted, so the post is awaited at the fake
        // service.
        var response = await Send(HttpMethod.Get, $"/report?txid={txid}&eh_service_url={Uri.EscapeDataString(serviceUrl.ToString())}&akey={AKey}&ukey={UKey}");
        var report = await agent.Service.WaitForPostTo(serviceUrl);

        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        // The link's keys are dropped, so nothing can sign: the plain report is sent.
        Assert.Null(report["base64_payload_data"]);
        Assert.Equal(txid, (string)report["txid"]);
        Assert.Equal("linux", (string)report["os"]);
        Assert.Equal(AgentFixture.AcceptedOrigin, (string)report["http_origin"]);
    }

    [Fact]
    public async Task ReportRefusesABadQueryOrBody()
    {
        var goodUrl = Uri.EscapeDataString(AgentFixture.ServiceUrl("bad").ToString());
        var txid = Guid.NewGuid();

        // In order: a txid that is not a GUID, a service URL off the allowed hosts, a non-JSON
        // content type, an unparseable body, an http URL, and a lowercase akey.
        Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Get, $"/report?txid=not-a-guid&eh_service_url={goodUrl}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Get, $"/report?txid={txid}&eh_service_url=https%3A%2F%2Fattacker.test%2F")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Post, "/report", json: "{}", contentType: "text/plain")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Post, "/report", json: "not json")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Post, "/report", json: $"{{\"txid\":\"{txid}\",\"eh_service_url\":\"http://tenant.endpointhealth.svc-vendor.example/\"}}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Post, "/register", json: $"{{\"txid\":\"{txid}\",\"eh_service_url\":\"{AgentFixture.ServiceUrl("r")}\",\"akey\":\"lowercase\",\"ukey\":\"{UKey}\"}}")).StatusCode);
    }

    [Fact]
    public async Task RegisterMakesTpmKeysAndReportsThemThenReportsAreSignedWithThem()
    {
        var registerUrl = AgentFixture.ServiceUrl("register");
        var reportUrl = AgentFixture.ServiceUrl("post-report");

        // Registration posts both public keys as PEM. The report that follows must carry a
        // signature from each of them.
        var registered = await Send(HttpMethod.Post, "/register",
            json: $"{{\"txid\":\"{Guid.NewGuid()}\",\"eh_service_url\":\"{registerUrl}\",\"akey\":\"{AKey}\",\"ukey\":\"{UKey}\",\"compkey\":\"{CompKey}\"}}");
        var registration = await agent.Service.WaitForPostTo(registerUrl);
        var registrationPayload = Decode(registration);
        var reported = await Send(HttpMethod.Post, "/report",
            json: $"{{\"txid\":\"{Guid.NewGuid()}\",\"eh_service_url\":\"{reportUrl}\",\"akey\":\"{AKey}\",\"ukey\":\"{UKey}\"}}");
        var report = await agent.Service.WaitForPostTo(reportUrl);

        Assert.Equal(HttpStatusCode.NoContent, registered.StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, reported.StatusCode);
        Assert.Equal(CompKey, (string)registrationPayload["compkey"]);
        using var computerKey = ECDsa.Create();
        computerKey.ImportFromPem((string)registrationPayload["computer_public_key"]);
        using var userKey = ECDsa.Create();
        userKey.ImportFromPem((string)registrationPayload["computer_user_public_key"]);
        Assert.True(SignedBy(computerKey, report, "computer_signature"));
        Assert.True(SignedBy(userKey, report, "user_signature"));
        // The signed report still holds the plain payload inside base64_payload_data.
        Assert.Equal("linux", (string)Decode(report)["os"]);
    }

    private static JsonNode Decode(JsonNode securePayload)
        => JsonNode.Parse(Convert.FromBase64String((string)securePayload["base64_payload_data"]));

    /// <summary>
    /// The TPM signs the SHA-256 digest it computes over the SHA-256 of the payload bytes.
    /// </summary>
    private static bool SignedBy(ECDsa key, JsonNode securePayload, string signature)
    {
        // The signature is DER-encoded (RFC 3279), not the raw r‖s form.
        var digest = SHA256.HashData(SHA256.HashData(Convert.FromBase64String((string)securePayload["base64_payload_data"])));
        return key.VerifyHash(digest, Convert.FromBase64String((string)securePayload["signatures"][signature]),
            DSASignatureFormat.Rfc3279DerSequence);
    }
}
