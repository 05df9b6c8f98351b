using System.Net;
using Microsoft.Win32;
using ObmeLia.DesktopSessions;
using ObmeLia.Enums;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace Security.Windows.Tests.Library;

public class WindowsRegistryServicesTests
{
    private class RunningUpdater : IAutoUpdaterStateService
    {
        /// <summary>
        /// Always reports the updater service as running.
        /// </summary>
        public AutoUpdaterState GetAutoUpdaterState() => AutoUpdaterState.ServiceRunning;
    }

    private static ConfigurationService Configuration(FakeRegistryService registry) => new(null, registry, new RunningUpdater());

    [Fact]
    public void PersistedTpmHandlesAboveIntMaxRoundTrip()
    {
        var localData = new LocalDataService(new FakeRegistryService());

        // 0x81000001 is 2164260865, above int.MaxValue of 2147483647, so it must come back
        // unsigned rather than negative.
        localData.SavePersistentTpmHandle("compkey", 0x81000001);

        Assert.Equal(0x81000001u, localData.GetPersistentTpmHandle("compkey"));
        Assert.Equal(new[] { "compkey" }, localData.GetPersistedTpmHandleNames());
        localData.RemovePersistentHandle("compkey");
        Assert.Null(localData.GetPersistentTpmHandle("compkey"));
    }

    [Fact]
    public void SessionLogoutHostsAreStoredPerCustomerAndUserAndCleared()
    {
        var storage = new SessionLogoutStorageService(Configuration(new FakeRegistryService()));
        storage.StoreLogoutParameters(new SessionLogoutData("AKEY0000000000000001", "UKEY0000000000000001", new Uri("https://api-one.example/x")));
        storage.StoreLogoutParameters(new SessionLogoutData("AKEY0000000000000002", "UKEY0000000000000002", new Uri("https://api-two.example/y")));

        var stored = storage.RetrieveAllLogoutParameters();

        Assert.Equal(new[] { "https://api-one.example/", "https://api-two.example/" }, stored.Select(d => d.ServiceUri.ToString()).Order());
        storage.ClearAllLogoutParameters();
        Assert.Empty(storage.RetrieveAllLogoutParameters());
    }

    [Fact]
    public void OnlyAllowListedAKeysMayUseAKeyRoutes()
    {
        var registry = new FakeRegistryService();
        // The entry has surrounding spaces and lower case, yet the upper-case key passes, so
        // entries are trimmed and compared case-insensitively.
        registry.SetRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, @"SOFTWARE\Valnovan\LanteLor", "allowed_akeys", new[] { " akey0000000000000001 " });
        var allowedAKeys = new AllowedAKeyService(Configuration(registry));

        allowedAKeys.ValidateRequest("/report", "GET", "AKEY0000000000000001");
        // OPTIONS requests and the /status route pass with a key off the list.
        allowedAKeys.ValidateRequest("/report", "OPTIONS", "AKEY0000000000000002");
        allowedAKeys.ValidateRequest("/status", "GET", "AKEY0000000000000002");
        // A trailing slash does not get past the check; the refusal is HttpListenerException with
        // 400.
        var refused = Assert.Throws<HttpListenerException>(() => allowedAKeys.ValidateRequest("/report/", "GET", "AKEY0000000000000002"));
        Assert.Equal((int)HttpStatusCode.BadRequest, refused.ErrorCode);
    }

    [Fact]
    public void AVersionPlaceholderMatchesOnlyAWholeVersion()
    {
        var registry = new FakeRegistryService();
        var uninstall = RegistryUtilities.UNINSTALL_REGISTRY_64_BIT;
        // "Agent 7.2.1 beta" has text after the version, so it must not match "Agent {version}".
        registry.SetRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, uninstall + @"\a", "DisplayName", "Agent 7.2.1 beta");
        registry.SetRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, uninstall + @"\a", "DisplayVersion", "beta");
        registry.SetRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, uninstall + @"\b", "DisplayName", "Agent 7.2.1");
        registry.SetRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, uninstall + @"\b", "DisplayVersion", "7.2.1.40");

        // The match returns the DisplayVersion of its subkey, not the version text in the name.
        Assert.Equal("7.2.1.40", RegistryUtilities.SearchSubkeysAndReturnVersion(RegistryView.Registry64, uninstall, "Agent {version}", registry));
        // No matching subkey gives an empty string, not null.
        Assert.Equal(string.Empty, RegistryUtilities.SearchSubkeysAndReturnVersion(RegistryView.Registry64, uninstall, "Other {version}", registry));
    }
}
