using System.Reflection;
using System.Text.Json.Nodes;
using LanteLor.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Web;

namespace Security.Tests.LinuxAgent;

/// <summary>
/// The agent as Program joins it (its service registrations, controllers and request buffering)
/// on a loopback port, with the software TPM, and with the endpoint health service replaced by a
/// client that records what the agent posts. Like the agent, it needs root (its key and local data
/// stores are under /etc/opt/valnovan).
/// </summary>
public sealed class AgentFixture : IAsyncLifetime
{
    public const string AcceptedOrigin = "https://acme.authportal.example";

    public RecordingServiceClient Service { get; } = new();
    public HttpClient Client { get; private set; }
    public IServiceProvider Services => _app.Services;
    private WebApplication _app;

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("TPM2LIB_SOFTWARE_TPM", "1");
        // The agent loads its embedded resources from the program's assembly.
        Assembly.SetEntryAssembly(typeof(LanteLor.Program).Assembly);
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.Services.RegisterServices().AddControllers();
        builder.Services.AddSingleton<IBaseHTTPClient>(Service);
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _app = builder.Build();
        _app.Use((context, next) =>
        {
            context.Request.EnableBuffering();
            return next(context);
        });
        _app.MapControllers();
        await _app.StartAsync();
        Client = new HttpClient { BaseAddress = new Uri(_app.Urls.First()) };
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();

    public static Uri ServiceUrl(string path) => new($"https://tenant.endpointhealth.svc-vendor.example/{path}");
}

[CollectionDefinition("LinuxAgent")]
public class LinuxAgentCollection : ICollectionFixture<AgentFixture>
{
}

/// <summary>
/// Stands in for the endpoint health service: keeps each JSON body posted, answers 200.
/// </summary>
public class RecordingServiceClient : IBaseHTTPClient
{
    private readonly List<(Uri Uri, JsonNode Body)> _posts = [];

    public async Task<JsonNode> WaitForPostTo(Uri uri)
    {
        for (var waited = 0; waited < 30_000; waited += 100)
        {
            lock (_posts)
            {
                var post = _posts.FirstOrDefault(p => p.Uri == uri);
                if (post.Body != null)
                {
                    return post.Body;
                }
            }
            await Task.Delay(100);
        }
        throw new TimeoutException("Nothing was posted to " + uri);
    }

    public Task<HttpResponseMessage> PostJson<T>(Uri requestUri, T payload, CancellationToken token = default)
    {
        lock (_posts)
        {
            _posts.Add((requestUri, JsonNode.Parse(new SerializeService().WriteObjectToString(payload))));
        }
        return Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new StringContent("{}") });
    }

    public Task<T> GetJson<T>(Uri requestUri, CancellationToken? token = null) where T : class => throw new NotSupportedException();
    public Task<bool> Post(Uri requestUri, string origin, CancellationToken token) => throw new NotSupportedException();
    public Task<HttpResponseMessage> Get(Uri requestUri) => throw new NotSupportedException();
    public Task DownloadFile(Uri requestUri, Stream targetStream, CancellationToken token) => throw new NotSupportedException();
    public bool CheckUriValidity(Uri requestUri) => WebUtilities.IsValidValnovanUri(requestUri);
}

/// <summary>
/// A timer the test fires by hand.
/// </summary>
public class ManualTimer : ObmeLia.Utilities.ITimer
{
    public List<double> StartedIntervals { get; } = [];
    public double Interval { get; set; }
    public bool AutoReset { get; set; }
    public bool Enabled { get; private set; }
    public event System.Timers.ElapsedEventHandler Elapsed;

    public void Start()
    {
        Enabled = true;
        StartedIntervals.Add(Interval);
    }

    public void Stop() => Enabled = false;
    public void Dispose() => Enabled = false;

    public void Fire()
    {
        Enabled = AutoReset;
        Elapsed?.Invoke(this, null);
    }
}
