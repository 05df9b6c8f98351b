using LanteLor.State;
using LanteLor.State.Actions;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Health;
using ObmeLia.Utilities.Services;
using Redux;

namespace Security.Windows.Tests.Desktop;

public class ActionCreatorTests
{
    [Fact]
    public async Task KeypairEnrollmentPostsItsSignedKeyAndClearsTheEnrollment()
    {
        var url = new Uri("https://dl.svc-vendor.example/enroll_keypair");
        // A null answer cannot be unboxed to a value-type return, so members returning a struct
        // get its default instead.
        var (data, _) = Fake<IHealthCheckData>.Create((method, args) => method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null);
        // Every reporter member other than PerformHealthCheck answers a successful report, so
        // posts.Calls.Last() is the post of the enrolled key.
        var (reporter, posts) = Fake<IDeviceHealthReporter>.Create((method, args) => method.Name == nameof(IDeviceHealthReporter.PerformHealthCheck)
            ? Task.FromResult(data) : Task.FromResult(new DeviceHealthReportResult { Success = true }));
        var (rpc, keys) = Fake<IRpcClientService>.Create((method, args) => method.ReturnType == typeof(Task) ? Task.CompletedTask : Task.FromResult("key"));
        var (health, _) = Fake<IHealthInformationService>.Create((method, args) => "1.0");
        var service = new DesktopAuthenticatorService(reporter, health, new SerializeService(), rpc, null, null);
        // The last argument runs each callback it is given at once, on the calling thread, so
        // every dispatch has happened when the await returns.
        var creator = new ActionCreator(null, null, service, null, null, null, null, null, null, callback => callback());
        var dispatched = new List<IAction>();

        await creator.EnrollAuthenticator(new AuthenticatorAdditionalKeypairEnrollmentData(Guid.NewGuid(), "DAAAAAAAAAAAAAAAAAAA",
            "DIAAAAAAAAAAAAAAAAAA", "DUAAAAAAAAAAAAAAAAAA", url, "trace", false))(action => { dispatched.Add(action); return action; }, () => null);

        Assert.Contains(keys.Calls, call => call.Method == nameof(IRpcClientService.EncryptAndStoreAuthenticatorKey) && (string)call.Args[2] == "DAAAAAAAAAAAAAAAAAAA");
        Assert.Equal(url, posts.Calls.Last().Args[0]);
        // The clear must be the last dispatch, so no enrollment state outlives a finished
        // enrollment.
        Assert.IsType<ClearEnrollmentStateAction>(dispatched.Last());
    }
}
