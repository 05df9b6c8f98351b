/*
 * Builds a real AutoUpdater from its own reader, checker and policy, and varies one condition per
 * InlineData row. AppcastServer serves the appcast, which gives the version, the minimum Windows
 * version and the installer signature. The file substitute hands temp folders, reads and deletes
 * through to disk. The process substitute records whether the agent was stopped and whether the
 * installer was run, and UpdateAsync's result says whether the update counted as applied.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using AutoUpdateService.Appcast;
using NSubstitute;
using ObmeLia.Extensions;
using ObmeLia.Utilities.Services;

namespace Security.Windows.Tests.SmallPrograms;

/// <summary>
/// The updater's decisions, with its own appcast reader, signature checker and policy; the appcast
/// is served in-process and Windows (10.0.22621.0) is faked. The installed version is the product
/// version the build writes into the app beside it (1.0.0, without a "+commit" suffix).
/// </summary>
public class AutoUpdaterTests
{
    private const string FeedUrl = "https://updates.example/appcast.json";
    private const string InstallerUrl = "https://updates.example/Setup.exe";
    private static readonly byte[] Installer = Encoding.ASCII.GetBytes("installer");

    /// <summary>
    /// The rows, in order: every check passes; the installer is signed by another key; the version
    /// is older than 1.0.0; the minimum build 26100 is above the faked 22621; every check passes
    /// but the installer exits with a nonzero code.
    /// </summary>
    [Theory]
    [InlineData("2.0.0", "10.0.19041.0", true, true)]
    [InlineData("2.0.0", "10.0.19041.0", false, false)]
    [InlineData("0.9.0", "10.0.19041.0", true, false)]
    [InlineData("2.0.0", "10.0.26100.0", true, false)]
    [InlineData("2.0.0", "10.0.19041.0", true, false, 1603)]
    public async Task AppliesOnlyANewerSignedVersionThatFitsThisWindows(string version, string minimumSystemVersion, bool validSignature, bool applied, int installerExitCode = 0)
    {
        using var signingKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        using var otherKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // The signature covers the SHA-512 of the installer bytes. The invalid row signs with
        // otherKey, which cannot verify against the signingKey public key given to
        // SignatureChecker.
        var signature = Convert.ToBase64String((validSignature ? signingKey : otherKey).SignHash(SHA512.HashData(Installer)));
        var appcast = $"{{\"application\":{{\"version\":\"{version}\",\"minimumSystemVersion\":\"{minimumSystemVersion}\",\"url\":\"{InstallerUrl}\",\"windowsDsaSignature\":\"{signature}\"}}}}";

        var system = Substitute.For<ISystemService>();
        // DeviceFamilyVersion packs major, minor, build and revision into 16 bits each, from the
        // top. Shifting 10 left by 48 and 22621 left by 16 gives 10.0.22621.0, written as a
        // decimal string.
        system.GetDeviceFamilyVersion().Returns(((10UL << 48) | (22621UL << 16)).ToString());
        var registry = Substitute.For<IRegistryService>();
        var process = Substitute.For<IProcessService>();
        process.IsRunning("HealthAgent").Returns(true);
        process.RunCommandGetExitCode(Arg.Any<string>(), Arg.Any<string>()).Returns(installerExitCode);
        var files = Substitute.For<IFileService>();
        // The version is read from the file of the same name with a .dll extension.
        files.GetProductVersionFromPath(Arg.Any<string>()).Returns(c => new FileService().GetProductVersionFromPath(Path.ChangeExtension(c.Arg<string>(), ".dll")));
        // Each request creates a fresh directory, and DeleteTempFolder really removes it, so the
        // downloaded installer goes to disk and is cleaned up.
        files.GetTempFolderPath(true).Returns(_ => Directory.CreateTempSubdirectory().FullName);
        files.OpenRead(Arg.Any<string>()).Returns(c => File.OpenRead(c.Arg<string>()));
        files.DeleteTempFolder(Arg.Any<string>()).Returns(c => { Directory.Delete(c.Arg<string>(), true); return true; });

        var updater = new AutoUpdater(
            new UpdateService(new HttpClient(new AppcastServer(appcast)), new SerializeService()),
            files, system, registry,
            new SignatureChecker(Convert.ToBase64String(signingKey.ExportSubjectPublicKeyInfo())),
            process, new AppcastProvider(process), new UpdatePolicy(registry, system), new ThreadAdapter());

        Assert.Equal(applied, await updater.UpdateAsync(FeedUrl));
        // A failing installer still ran, so the agent stop and the installer command are expected
        // once whenever the installer is reached. They are expected zero times when a check
        // rejects the update first.
        var installerRan = applied || installerExitCode != 0;
        process.Received(installerRan ? 1 : 0).TerminateProcess("HealthAgent");
        process.Received(installerRan ? 1 : 0).RunCommandGetExitCode(Arg.Any<string>(), Arg.Is<string>(a => a.Contains("Setup.exe")));
    }

    private class AppcastServer(string appcast) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Any URL other than the feed gets the installer bytes, the same bytes the signature
            // was made over.
            HttpContent content = request.RequestUri!.AbsoluteUri == FeedUrl ? new StringContent(appcast) : new ByteArrayContent(Installer);
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = content });
        }
    }
}
