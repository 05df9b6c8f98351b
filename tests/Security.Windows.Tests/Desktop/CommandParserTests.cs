using System.Text;
using ObmeLia.Command;
using ObmeLia.Communication.Handlers;
using ObmeLia.Extensions;

namespace Security.Windows.Tests.Desktop;

public class CommandParserTests
{
    /// <summary>
    /// Percent-encoded so the nested URL stays one query value instead of splitting at its own
    /// separators.
    /// </summary>
    private const string ServiceUrl = "https%3A%2F%2Fdl.svc-vendor.example%2Fcheckin";

    [Theory]
    [InlineData("http://127.0.0.1:53106/report?txid=2f1c2d9e-8a4b-4d6e-9a3f-1b2c3d4e5f60&eh_service_url=" + ServiceUrl, CommandType.Report)]
    [InlineData("http://127.0.0.1:53106/status?eh_status_url=" + ServiceUrl, CommandType.Status)]
    [InlineData("http://127.0.0.1:53106/close?process_file_name=installer.exe", CommandType.CloseApp)]
    [InlineData("http://127.0.0.1:53106/notify_update", CommandType.NotifyUpdate)]
    [InlineData("http://127.0.0.1:53106/feature?fid=sessions", CommandType.Feature)]
    [InlineData("http://127.0.0.1:53106/sso_username?akey=DAAAAAAAAAAAAAAAAAAA", CommandType.SsoEmail)]
    [InlineData("https://status?eh_status_url=" + ServiceUrl, CommandType.Status)]
    public void EachLaunchActionGivesItsCommand(string uri, CommandType expected)
    {
        Assert.Equal(expected, CommandParser.ParseUriString(new Uri(uri)).Type);
    }

    [Fact]
    public void CalriLiaAlertTakesRouteFromPathAndMessageFromCode()
    {
        var command = (CalriLiaAlertCommand)CommandParser.ParseUriString(
            new Uri("http://127.0.0.1:53106/calrilia/error"),
            new Dictionary<string, string> { { CommandParser.CalriLiaCodeKey, "CertificateError" } });

        Assert.Equal("error", command.CalriLiaRoute);
        Assert.Equal("CertificateError", command.CalriLiaMessage);
        // Without the code key the same route is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => CommandParser.ParseUriString(new Uri("http://127.0.0.1:53106/calrilia/error")));
    }

    [Fact]
    public void AReportLinkCarriesItsCustomAgentsUrlAndHash()
    {
        var command = (HealthReportCommand)CommandParser.ParseUriString(new Uri("http://127.0.0.1:53106/report?txid=2f1c2d9e-8a4b-4d6e-9a3f-1b2c3d4e5f60&eh_service_url="
            + ServiceUrl + "&custom_agents_url=https%3A%2F%2Fdl.svc-vendor.example%2Fagents.json&custom_agents_sha256=ab12"));

        Assert.Equal(new Uri("https://dl.svc-vendor.example/agents.json"), command.CustomAgentsUrl);
        Assert.Equal("ab12", command.CustomAgentsSha256);
    }

    [Theory]
    [InlineData("http://127.0.0.1:53106/unknown")]
    [InlineData("ftp://status?eh_status_url=" + ServiceUrl)]
    [InlineData("http://127.0.0.1:53106/report?txid=not-a-guid&eh_service_url=" + ServiceUrl)]
    [InlineData("http://127.0.0.1:53106/report?txid=2f1c2d9e-8a4b-4d6e-9a3f-1b2c3d4e5f60&eh_service_url=https%3A%2F%2Fattacker.test%2F")]
    public void RejectsUnknownActionsSchemesAndBadReportParameters(string uri)
    {
        Assert.Throws<ArgumentException>(() => CommandParser.ParseUriString(new Uri(uri)));
    }

    /// <summary>
    /// Both keys are shared by the posted bodies that need them.
    /// </summary>
    private const string Keys = "\"akey\":\"DIAAAAAAAAAAAAAAAAAA\",\"ukey\":\"DUAAAAAAAAAAAAAAAAAA\"";

    [Theory]
    [InlineData(typeof(RegisterCommand), "{\"txid\":\"2f1c2d9e-8a4b-4d6e-9a3f-1b2c3d4e5f60\",\"eh_service_url\":\"https://dl.svc-vendor.example/r\"," + Keys + "}")]
    [InlineData(typeof(BluetoothAdvertisementCommand), "{\"service_uuid\":\"service\",\"encrypted_payload\":\"payload\"}")]
    [InlineData(typeof(EnrollAuthenticatorKeypairCommand), "{\"txid\":\"2f1c2d9e-8a4b-4d6e-9a3f-1b2c3d4e5f60\",\"req_trace_group\":\"t\",\"dakey\":\"DAAAAAAAAAAAAAAAAAAA\",\"enroll_url\":\"https://dl.svc-vendor.example/e\",\"biometrics_required\":true," + Keys + "}")]
    [InlineData(typeof(OpenSystemBrowserCommand), "{\"url\":\"https://help.vendor.example/page\"}")]
    public void PostedBodiesParseIntoTheirCommands(Type commandType, string json)
    {
        Assert.IsType(commandType, ParsePosted(commandType, json));
    }

    [Fact]
    public void OpenSystemBrowserRefusesPagesOffTheAllowList()
    {
        // Invoking by reflection wraps the parser's exception in TargetInvocationException, so the
        // ArgumentException is its inner exception.
        var refused = Assert.Throws<System.Reflection.TargetInvocationException>(() =>
            ParsePosted(typeof(OpenSystemBrowserCommand), "{\"url\":\"https://attacker.test/page\"}"));
        Assert.IsType<ArgumentException>(refused.InnerException);
    }

    private static object ParsePosted(Type commandType, string json)
    {
        // Every member other than the two getters is taken as the body stream, and each call gets
        // a fresh stream read from the start.
        var (request, _) = Fake<IHttpListenerRequest>.Create((method, args) => method.Name switch
        {
            "get_ContentType" => "application/json",
            "get_ContentEncoding" => Encoding.UTF8,
            _ => new MemoryStream(Encoding.UTF8.GetBytes(json))
        });
        // GetPostDataJsonFromRequest is generic, so the command type from the theory data is bound
        // with MakeGenericMethod.
        return typeof(PostJsonDataHandler).GetMethod(nameof(PostJsonDataHandler.GetPostDataJsonFromRequest))
            .MakeGenericMethod(commandType).Invoke(new PostJsonDataHandler(), new object[] { request });
    }
}
