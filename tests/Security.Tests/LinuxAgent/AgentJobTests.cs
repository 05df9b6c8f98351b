using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using LanteLor.Workers;
using Microsoft.Extensions.DependencyInjection;
using ObmeLia.Configuration;
using ObmeLia.Health;
using ObmeLia.Package;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Package;
using ObmeLia.WiFi;
using WelsaTra.Utilities.Services;

namespace Security.Tests.LinuxAgent;

[Collection("LinuxAgent")]
public class AgentJobTests(AgentFixture agent)
{
    [Fact]
    public async Task WiFiScannerScansAfterThirtySecondsThenEveryFifteenMinutesWithoutStoppingOnAFailedScan()
    {
        // Fire runs the first scan. The loop then waits up to 10 s (200 × 50 ms) for the scanner
        // to restart the timer with the regular interval.
        var timer = new ManualTimer();
        var cache = new HealthDataCache();
        // The agent's Wi-Fi service runs nmcli, which fails here (no Wi-Fi, or not installed).
        var scanner = new WiFiScanner(agent.Services.GetRequiredService<IWiFiService>(), cache, timer);

        scanner.StartBackgroundScan();
        timer.Fire();
        for (var waited = 0; timer.StartedIntervals.Count < 2 && waited < 10_000; waited += 50)
        {
            await Task.Delay(50);
        }

        // Proves that a failed scan still reschedules and caches no networks.
        Assert.Equal([Constants.WiFi.InitialScanIntervalInMillis, Constants.WiFi.ScanIntervalInMillis], timer.StartedIntervals);
        Assert.Empty(cache.WiFiNetworks);
    }

    [Fact]
    public async Task PackageRemovalWorkerRemovesAnInstalledPackageAndSkipsWhenItIsAbsent()
    {
        // Installed: the timer starts at 60 000 ms, and firing it removes the package once and
        // disables the timer. Absent: the timer never starts.
        var installed = new FakePackageManager { Installed = true };
        var installedTimer = new ManualTimer();
        var absentTimer = new ManualTimer();

        // Run awaits ExecuteTask, so the worker's start-up has finished before the timer is fired.
        await Run(new DhaPackageRemovalWorker(new DhaPackageRemovalScanner(installed, installedTimer)));
        installedTimer.Fire();
        await Run(new DhaPackageRemovalWorker(new DhaPackageRemovalScanner(new FakePackageManager(), absentTimer)));

        Assert.Equal([60_000d], installedTimer.StartedIntervals);
        Assert.Equal(1, installed.Removals);
        Assert.False(installedTimer.Enabled);
        Assert.Empty(absentTimer.StartedIntervals);
    }

    [Fact]
    public void PersistedTpmKeysAreReloadedAndCanAllBeRemoved()
    {
        var registration = agent.Services.GetRequiredService<IRegistrationService>();
        var tpmService = agent.Services.GetRequiredService<ITpmService>();
        var localData = agent.Services.GetRequiredService<ILocalDataService>();
        var keys = agent.Services.GetRequiredService<IKeyStorageService>();
        const string akey = "LIFECYCLEAAAAAAAAAAA", ukey = "LIFECYCLEUAAAAAAAAAA";
        var keyName = $"privatekey-{akey}-{ukey}";

        // The first Sign persists the key's handle and the second loads it. After removal the
        // handle record and the qualified-name key are gone, but the key files remain, so signing
        // still works.
        registration.CreateUserSigningKey(akey, ukey);
        registration.Sign(akey, ukey, "persists the key");
        var persisted = localData.GetPersistentTpmHandle(keyName);
        registration.Sign(akey, ukey, "loads the persisted key");
        // Removal uses its own connection, which is disposed before the checks.
        using (var tpm = new TpmConnector().Connect())
        {
            tpmService.RemoveAllPersistedKeys(tpm);
        }

        Assert.NotNull(persisted);
        Assert.Null(localData.GetPersistentTpmHandle(keyName));
        Assert.False(keys.KeyExists(keyName + "-handlequalifiedname"));
        Assert.NotEmpty(registration.Sign(akey, ukey, "the key files still sign"));
    }

    [Fact]
    public void ClearPersistedTpmKeysExitsZeroWithAndWithoutATpm()
    {
        // The flag ends the process, so the agent runs as a child. TPM2LIB_SOFTWARE_TPM picks a
        // software TPM or none.
        var withTpm = RunAgent(["--clear-persisted-tpm-keys"], softwareTpm: true);
        var withoutTpm = RunAgent(["--clear-persisted-tpm-keys"], softwareTpm: false);

        Assert.Equal(0, withTpm.ExitCode);
        Assert.Contains("Cleared persisted TPM keys", withTpm.Output);
        Assert.Equal(0, withoutTpm.ExitCode);
        Assert.Contains("No TPM present", withoutTpm.Output);
    }

    [Fact]
    public async Task StartedAsRootItServesHttpsOnTheFirstFreePortOfItsRange()
    {
        const string pfx = "/etc/opt/valnovan/elvemex/https/elvemex.pfx";
        // A certificate already there is left alone, and one is written only when missing.
        if (!File.Exists(pfx))
        {
            // What the installer puts there: a certificate for localhost, no password.
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(1));
            Directory.CreateDirectory(Path.GetDirectoryName(pfx));
            File.WriteAllBytes(pfx, certificate.Export(X509ContentType.Pfx));
        }
        // Started without setpriv, so it runs as the test's own user, which has to be root here.
        var start = new ProcessStartInfo("dotnet") { ArgumentList = { Path.Combine(AppContext.BaseDirectory, "LanteLor.dll") }, RedirectStandardOutput = true };
        using var process = Process.Start(start);
        try
        {
            int port = 0;
            // The port comes from the last "Binding to https port" line before "Starting
            // WebServer". If output ends first, the port stays 0.
            while (await process.StandardOutput.ReadLineAsync() is { } line && !line.Contains("Starting WebServer"))
            {
                var binding = Regex.Match(line, "Binding to https port (\\d+)");
                port = binding.Success ? int.Parse(binding.Groups[1].Value) : port;
            }
            // The localhost certificate is self-signed, so validation is switched off for this
            // client.
            using var client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
            client.DefaultRequestHeaders.Add("Origin", AgentFixture.AcceptedOrigin);
            HttpResponseMessage response = null;
            // "Starting WebServer" comes just before the server starts listening.
            for (var attempt = 0; response == null && attempt < 50; attempt++)
            {
                // Up to 50 tries, 100 ms apart, about 5 s in all.
                try { response = await client.GetAsync($"https://localhost:{port}/alive"); }
                catch (HttpRequestException) { await Task.Delay(100); }
            }

            Assert.Contains(port, Constants.HttpsListenerPortRange);
            Assert.Equal(System.Net.HttpStatusCode.NoContent, response.StatusCode);
        }
        finally
        {
            // Killed in finally so that a failed assertion does not leave the server holding its
            // port.
            process.Kill();
        }
    }

    [Fact]
    public void StartingAsAnotherUserThanRootExitsOne()
    {
        // setpriv drops to the given uid and gid and clears all groups.
        var run = RunAgent([], softwareTpm: false, asUser: 65534);

        Assert.Equal(1, run.ExitCode);
        Assert.Contains("Error: must be run as root", run.Output);
    }

    private static async Task Run(Microsoft.Extensions.Hosting.BackgroundService worker)
    {
        await worker.StartAsync(CancellationToken.None);
        await worker.ExecuteTask;
    }

    /// <summary>
    /// Runs the built agent as a program; these paths end the process, so they are run apart.
    /// </summary>
    private static (int ExitCode, string Output) RunAgent(string[] args, bool softwareTpm, int? asUser = null)
    {
        var agentDll = Path.Combine(AppContext.BaseDirectory, "LanteLor.dll");
        var start = asUser == null
            ? new ProcessStartInfo("dotnet") { ArgumentList = { agentDll } }
            : new ProcessStartInfo("setpriv") { ArgumentList = { $"--reuid={asUser}", $"--regid={asUser}", "--clear-groups", "dotnet", agentDll } };
        args.ToList().ForEach(start.ArgumentList.Add);
        start.RedirectStandardOutput = start.RedirectStandardError = true;
        start.Environment["TPM2LIB_SOFTWARE_TPM"] = softwareTpm ? "1" : "0";
        // A dropped user can't read the root-owned home of the SDK.
        start.Environment["DOTNET_CLI_HOME"] = Path.GetTempPath();
        using var process = Process.Start(start);
        // Both streams are read at once, before waiting, so a full pipe cannot stall the child.
        // The wait gives up after 60 s.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        Assert.True(process.WaitForExit(60_000));
        return (process.ExitCode, output.Result + error.Result);
    }

    private class FakePackageManager : IPackageManagerService
    {
        public bool Installed { get; set; }
        public int Removals { get; private set; }
        public string GetPackageFromPackageFile(string packageFilePath) => throw new NotSupportedException();
        public string GetVersionFromPackage(string package) => throw new NotSupportedException();
        /// <summary>
        /// Only that one package name counts as installed.
        /// </summary>
        public bool IsPackageInstalled(string package) => package == "valnovan-device-health" && Installed;

        public void RemoveDhaPackage()
        {
            Removals++;
            Installed = false;
        }
    }
}
