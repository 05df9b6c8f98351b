using LanteLor;
using LanteLor.State;
using LanteLor.State.Actions;
using ObmeLia.Command;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.Enums;
using ObmeLia.Health;
using ObmeLia.Utilities.Services;
using ObmeLia.Web;
using static ObmeLia.Remediation.RemediationEntities;

namespace Security.Windows.Tests.Desktop;

public class CommandProcessorTests
{
    private const string AKey = "DIAAAAAAAAAAAAAAAAAA";
    private const string UKey = "DUAAAAAAAAAAAAAAAAAA";
    private const string DaKey = "DAAAAAAAAAAAAAAAAAAA";
    private static readonly Uri ServiceUrl = new("https://dl.svc-vendor.example/checkin");

    /// <summary>
    /// The HTTP client answers every call with status, null by default; encryptionSupported is
    /// passed as the second argument of every EncryptionStatus.
    /// </summary>
    private static (CommandProcessor Processor, Fake<IActionCreator> ActionCreator) Create(
        EndpointHealthStatusResponse status = null, bool encryptionSupported = true)
    {
        var (actionCreator, fake) = Fake<IActionCreator>.Create();
        var (httpClient, _) = Fake<IBaseHTTPClient>.Create((method, args) => Task.FromResult(status));
        var (healthInformation, _) = Fake<IHealthInformationService>.Create((method, args) => new EncryptionStatus(false, encryptionSupported));
        return (new CommandProcessor(httpClient, actionCreator, null, null, new SerializeService(), healthInformation), fake);
    }

    /// <summary>
    /// Each entry pairs a command with the one IActionCreator member it must reach; a notify update
    /// goes through AsyncAction.
    /// </summary>
    public static IEnumerable<object[]> CommandsWithTheirActions() => new[]
    {
        new object[] { CommandParser.ParseUriString(new Uri($"http://127.0.0.1:53106/report?txid={Guid.NewGuid()}&eh_service_url={ServiceUrl}")), nameof(IActionCreator.ReportHealthData) },
        new object[] { new CloseAppCommand("installer.exe", 100, ApplicationState.Restarting), nameof(IActionCreator.CloseApp) },
        new object[] { new NotifyUpdateCommand(), nameof(IActionCreator.AsyncAction) },
        new object[] { new SerializeService().ReadObjectFromBytes<RegisterCommand>(System.Text.Encoding.UTF8.GetBytes(
            $"{{\"txid\":\"{Guid.NewGuid()}\",\"eh_service_url\":\"{ServiceUrl}\",\"akey\":\"{AKey}\",\"ukey\":\"{UKey}\"}}")), nameof(IActionCreator.Register) },
        new object[] { new BluetoothAdvertisementCommand("service", "payload"), nameof(IActionCreator.StartBluetoothAdvertisement) },
        new object[] { new EnrollAuthenticatorKeypairCommand(Guid.NewGuid(), "trace", AKey, DaKey, UKey, ServiceUrl, true), nameof(IActionCreator.EnrollAuthenticator) },
        new object[] { new EnrollAuthenticatorResponseCommand(Guid.NewGuid(), "trace", DaKey, AKey, UKey, ServiceUrl, true, null), nameof(IActionCreator.EnrollAuthenticatorResponse) },
        new object[] { new PerformMfaCommand(null), nameof(IActionCreator.InitializeMfaState) },
        new object[] { new AuthenticatorTimeoutCommand(Guid.NewGuid(), AKey, UKey, "trace", null, ServiceUrl), nameof(IActionCreator.ProcessAuthenticatorTimeout) },
        new object[] { new OpenSystemBrowserCommand(new Uri("https://vendor.example/help"), null, null), nameof(IActionCreator.OpenSystemBrowser) },
    };

    [Theory]
    [MemberData(nameof(CommandsWithTheirActions))]
    public async Task EachCommandReachesItsAction(ICommand command, string action)
    {
        var (processor, actionCreator) = Create();

        await processor.ProcessCommand(command);

        // Exactly one action-creator call per command: no extra dispatches alongside the expected
        // one.
        Assert.Equal(action, Assert.Single(actionCreator.Calls).Method);
    }

    [Fact]
    public async Task CommandsWithoutAnActionDispatchNothing()
    {
        var (processor, actionCreator) = Create();

        // Feature and SsoEmail commands yield null and make no action-creator call.
        Assert.Null(await processor.ProcessCommand(new FeatureCommand("sessions")));
        Assert.Null(await processor.ProcessCommand(new SsoEmailCommand(AKey)));
        Assert.Empty(actionCreator.Calls);
    }

    [Fact]
    public async Task EnrollCommandBecomesAuthenticatorEnrollmentData()
    {
        var (processor, actionCreator) = Create();

        await processor.ProcessCommand(new EnrollAuthenticatorCommand("ana@acme.example", Guid.NewGuid(), DaKey, AKey, UKey,
            ServiceUrl, "trace", "Acme", isSilentEnroll: true, biometricsRequired: true, "nonce"));

        // The enrollment data is the only argument checked, as the first argument of the single
        // call.
        var enrollment = Assert.IsType<AuthenticatorEnrollmentData>(Assert.Single(actionCreator.Calls).Args[0]);
        Assert.Equal("ana@acme.example", enrollment.Username);
        Assert.Equal(DaKey, enrollment.DesktopAuthenticatorKey);
        Assert.True(enrollment.IsSilentEnroll);
        Assert.True(enrollment.BiometricsRequired);
    }

    [Fact]
    public async Task StatusListsFailuresTheDeviceCanFix()
    {
        var status = new EndpointHealthStatusResponse
        {
            Status = new StatusObject
            {
                Failures = new List<string> { "updates", "encryption", "browser" },
                HelpdeskMessage = "Call IT",
                RemediationMessages = new Dictionary<string, object> { { "updates", "Update now" }, { "browser", "Old" } }
            }
        };
        // With encryption reported as unsupported, the "encryption" failure must map to
        // EncryptionUnsupported.
        var (processor, actionCreator) = Create(status, encryptionSupported: false);

        await processor.ProcessCommand(new StatusCommand(ServiceUrl));

        var required = Assert.IsType<ActionRequiredAction>(Assert.Single(actionCreator.Calls).Args[0]);
        // "browser" has no entity in the expected list, so it is dropped; the others keep their
        // order.
        Assert.Equal(new[] { RemediationEntity.Updates, RemediationEntity.EncryptionUnsupported }, required.Failures);
        Assert.Equal("Call IT", required.HelpdeskText);
        // The "browser" message is dropped with its failure, leaving only the message for updates.
        Assert.Equal("Update now", Assert.Single(required.RemediationMessages).Value);
    }

    [Fact]
    public async Task StatusWithoutAnAnswerDispatchesNothing()
    {
        // A null status answer must give a null result and no dispatch.
        var (processor, actionCreator) = Create(status: null);

        Assert.Null(await processor.ProcessCommand(new StatusCommand(ServiceUrl)));
        Assert.Empty(actionCreator.Calls);
    }
}
