// Stand-in for the vendor's endpoint health web service, the eh_service_url the Linux agent
// (007_LanteLor) posts health reports and registrations to; the real service can't be had here.
// It serves HTTPS on 127.0.0.1 for one *.example host name, with a certificate it makes at start
// and signs with the stand-in CA beside this file (ca.key; ca.crt ships as the agent's pinned CA),
// and prints every request it gets: the path, the JSON body and, for a signed (secure) payload,
// the decoded report and its signatures. It answers 200 with an empty JSON object.
//   dotnet run --project stubs/EndpointHealthService -- [host] [port]
// Defaults: tenant.endpointhealth.svc-vendor.example, 8443.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var host = args.Length > 0 ? args[0] : "tenant.endpointhealth.svc-vendor.example";
var port = args.Length > 1 ? int.Parse(args[1]) : 8443;

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel =>
    kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(CreateServerCertificate(host))));
var app = builder.Build();

var indented = new JsonSerializerOptions { WriteIndented = true };
app.MapPost("/{**path}", async (HttpRequest request) =>
{
    using var reader = new StreamReader(request.Body, Encoding.UTF8);
    var body = await reader.ReadToEndAsync();
    var output = new StringBuilder($"{DateTime.UtcNow:O} POST {request.Path} ({request.ContentType})\n");
    try
    {
        var json = JsonNode.Parse(body);
        output.AppendLine(json.ToJsonString(indented));
        // A secure payload carries the report as Base64 beside its signatures.
        if (json?["base64_payload_data"]?.GetValue<string>() is { } payload)
        {
            var report = JsonNode.Parse(Convert.FromBase64String(payload));
            output.AppendLine("signatures: " + json["signatures"]?.ToJsonString());
            output.AppendLine("decoded payload:\n" + report.ToJsonString(indented));
        }
    }
    catch (Exception e) when (e is JsonException or FormatException)
    {
        output.AppendLine(body);
    }
    Console.WriteLine(output);
    return Results.Text("{}", "application/json");
});

Console.WriteLine($"Endpoint health stand-in listening on https://{host}:{port}/");
app.Run();

static X509Certificate2 CreateServerCertificate(string host)
{
    var directory = AppContext.BaseDirectory;
    using var caKey = ECDsa.Create();
    caKey.ImportFromPem(File.ReadAllText(Path.Combine(directory, "ca.key")));
    using var ca = X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(directory, "ca.crt"))).CopyWithPrivateKey(caKey);

    using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    var request = new CertificateRequest($"CN={host}", key, HashAlgorithmName.SHA256);
    var names = new SubjectAlternativeNameBuilder();
    names.AddDnsName(host);
    request.CertificateExtensions.Add(names.Build());
    request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
    var notBefore = DateTimeOffset.UtcNow.AddDays(-1);
    using var signed = request.Create(ca, notBefore < ca.NotBefore ? ca.NotBefore : notBefore,
        DateTimeOffset.UtcNow.AddDays(30), RandomNumberGenerator.GetBytes(16));
    using var withKey = signed.CopyWithPrivateKey(key);
    return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
}
