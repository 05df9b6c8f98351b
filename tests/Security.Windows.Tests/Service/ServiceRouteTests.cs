/*
 * Drives the service's RPC routes end to end through the shared ServiceHost fixture. Each test
 * either calls RpcClientService, which is built on the fixture's client connection factory, or
 * calls Call, which opens a pipe named after one route, sends one request and reads one reply. The
 * routes return PEM public keys, and SignedBy checks the signatures locally against them. xUnit
 * gives the whole class one fixture, so all tests share its key storage, registry, store and
 * substitutes. A test that must not disturb another registration therefore registers its own user
 * or application key.
 */
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using NSubstitute;
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Communication.Rpc;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Configuration;
using ObmeLia.Configuration.Agents.AiAgents;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.Extensions;
using ObmeLia.Health;
using ObmeLia.Utilities.Services;

namespace Security.Windows.Tests.Service;

/// <summary>
/// The routes of the service's RPC host, called as its clients call them, over the pipes.
/// </summary>
public class ServiceRouteTests : IClassFixture<ServiceHost>
{
    /// <summary>
    /// RegisterSignGetCompkeyAndCleanup registers this trio. ValidateSignatureRejectsBadBase64
    /// names AKey and UKey without registering, and every registration in the class passes CompKey.
    /// </summary>
    private const string AKey = "DIAKEY00000000000001";
    private const string UKey = "DUUKEY00000000000001";
    private const string CompKey = "COMPKEY0000000000001";
    private readonly ServiceHost service;
    private readonly RpcClientService client;

    public ServiceRouteTests(ServiceHost service)
    {
        this.service = service;
        // The typed client wraps the fixture's connection factory, so its calls go over the same
        // pipes as Call.
        client = new RpcClientService(service.Client);
    }

    [Fact]
    public async Task RegisterSignGetCompkeyAndCleanup()
    {
        var payload = Encoding.UTF8.GetBytes("{\"health\":\"ok\"}");

        // Register returns the PEM public keys of the computer and user key pairs that SignPayload
        // then signs with.
        var registered = await client.Register(AKey, UKey, CompKey, false);
        var signed = await client.SignPayload(AKey, UKey, payload);
        Assert.True(SignedBy(registered.ComputerPublicKey, payload, signed.ComputerSignatureBase64));
        Assert.True(SignedBy(registered.UserPublicKey, payload, signed.UserSignatureBase64));
        Assert.Equal(CompKey, (await client.GetComputerKey(AKey)).ComputerKey);

        // CleanupRegistrationData reports success as true.
        Assert.True(await client.CleanupRegistrationData(AKey, UKey));
        // The user key is gone; the computer key, which is not the user's, still signs.
        signed = await client.SignPayload(AKey, UKey, payload);
        Assert.Null(signed.UserSignatureBase64);
        Assert.True(SignedBy(registered.ComputerPublicKey, payload, signed.ComputerSignatureBase64));
    }

    [Fact]
    public async Task SseRegisterSignAndCleanup()
    {
        const string ztnaId = "ztna-device-1";
        var payload = Encoding.UTF8.GetBytes("sse payload");

        // A real P-256 key stands behind the substituted key storage provider, so the registration
        // signature can be verified with enrollKey. It signs the raw payload with a single SHA-256
        // in DER form, unlike the device key, which SignedBy checks.
        using var enrollKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var enrollKeypair = Substitute.For<IECDsa>();
        enrollKeypair.SignDataAsAsn1Der(Arg.Any<byte[]>()).Returns(call => enrollKey.SignData(call.Arg<byte[]>(), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence));
        service.KeyStorageProvider.Connect("enroll-key").Returns(enrollKeypair);
        // A key name the provider cannot open throws, as a missing keyset does, and the route must
        // still return the device signature.
        service.KeyStorageProvider.Connect("absent-key").Returns(_ => throw new CryptographicException("Keyset does not exist"));

        // 42 is the organization id. This id and ztnaId together address the stored device key and
        // device id in every later call and in cleanup.
        var devicePublicKey = await client.SseRegister(42, ztnaId, "valnovan-device-1");
        var signatures = await client.SignSsePayload(42, ztnaId, payload, "enroll-key");
        Assert.True(SignedBy(devicePublicKey, payload, signatures.DeviceSignature));
        Assert.True(enrollKey.VerifyData(payload, Convert.FromBase64String(signatures.RegistrationSignature), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence));
        // The enrollment key pair is optional: without it only the device signs.
        signatures = await client.SignSsePayload(42, ztnaId, payload, "absent-key");
        Assert.True(SignedBy(devicePublicKey, payload, signatures.DeviceSignature));
        Assert.Null(signatures.RegistrationSignature);
        // The device id is encrypted and stored after the reply (read until it is whole).
        Assert.Equal("valnovan-device-1", await Eventually(() => service.RegistrationService.RetrieveAndDecryptValnovanDeviceId(ztnaId, 42)));

        // After cleanup, the signing route reports the missing key in ErrorMessage and reading the
        // device id throws FileNotFoundException, so cleanup removes both. The payload "AA=="
        // decodes to one zero byte, a valid payload, so the failure can only come from the key.
        var cleanup = await Call<SseCleanupRegistrationDataRequest, SseCleanupRegistrationDataResponse>("sse_cleanup_registration_data",
            new SseCleanupRegistrationDataRequest { ZtnaDeviceId = ztnaId, OrgId = 42 });
        Assert.True(cleanup.DidSucceed);
        var after = await Call<SignSsePayloadRequest, SignSsePayloadResponse>("sign_sse_payload",
            new SignSsePayloadRequest { OrganizationId = 42, ZeroTrustNetworkAccessDeviceId = ztnaId, UnsignedPayloadBase64 = "AA==" });
        Assert.Equal("Signing key not found", after.ErrorMessage);
        Assert.Throws<FileNotFoundException>(() => service.RegistrationService.RetrieveAndDecryptValnovanDeviceId(ztnaId, 42));
    }

    [Theory]
    [InlineData(KeypairType.HardwareBacked)]
    [InlineData(KeypairType.SoftwareBacked)]
    public async Task AuthenticatorKeySignsAndDakeyIsReported(KeypairType keypairType)
    {
        // This test registers its own keys, so it does not touch the registration that
        // RegisterSignGetCompkeyAndCleanup cleans up.
        const string akey = "DIAKEY00000000000002", ukey = "DUUKEY00000000000002", dakey = "DAKEY000000000000002";
        var payload = Encoding.UTF8.GetBytes("mfa");
        await client.Register(akey, ukey, CompKey, false);

        // The create route's reply type is internal, so Reply reads only its PublicKey. The sign
        // request then names the same KeypairType as the create request.
        var created = await Call<CreateAuthenticatorSigningKeyRequest, Reply>("create_authenticator_signing_key",
            new CreateAuthenticatorSigningKeyRequest { ApplicationKey = akey, UserKey = ukey, KeypairType = keypairType });
        var signed = await Call<SignAuthenticatorPayloadRequest, SignAuthenticatorPayloadResponse>("sign_authenticator_payload",
            new SignAuthenticatorPayloadRequest { ApplicationKey = akey, UserKey = ukey, KeypairType = keypairType, UnsignedPayloadBase64 = Convert.ToBase64String(payload) });
        Assert.True(SignedBy(created.PublicKey, payload, signed.DesktopAuthenticatorSignatureBase64));

        // The store route's reply is not checked. get_reporting_identifiers must return the stored
        // key alongside the CompKey passed at registration.
        await Call<EncryptAndStoreAuthenticatorKeyRequest, Reply>("encrypt_and_store_authenticator_key",
            new EncryptAndStoreAuthenticatorKeyRequest { ApplicationKey = akey, UserKey = ukey, DesktopAuthenticatorKey = dakey });
        var identifiers = await Call<GetReportingIdentifiersRequest, GetReportingIdentifiersResponse>("get_reporting_identifiers",
            new GetReportingIdentifiersRequest { ApplicationKey = akey, UserKey = ukey });
        Assert.Equal((CompKey, dakey), (identifiers.ComputerKey, identifiers.DesktopAuthenticatorKey));
    }

    [Fact]
    public async Task EncryptionStatusIsReadOnceThenServedFromTheStore()
    {
        // As the later asserts show, IsEnabled follows the first argument of EncryptionStatus.
        service.Wmi.GetEncryptionStatus().Returns(new EncryptionStatus(true, true));

        Assert.True((await client.GetEncryptionStatus()).IsEnabled);
        Assert.True((await client.GetEncryptionStatus()).IsEnabled);
        // The route is called twice but reads WMI once: the second answer comes from the store
        // that the first read filled.
        await service.Wmi.Received(1).GetEncryptionStatus();

        // The volume monitor dispatches each change into the store.
        service.Store.Dispatch(new EncryptionStatusChangedAction(new EncryptionStatus(false, true)));
        Assert.False((await client.GetEncryptionStatus()).IsEnabled);
        // WMI is still read only once, because the new status comes from the dispatched action and
        // not from a fresh query.
        await service.Wmi.Received(1).GetEncryptionStatus();
    }

    [Fact]
    public async Task ActiveAgentsAreScannedWithTheCustomDefinitions()
    {
        // The substitutes match this URL and "sha" exactly, so a result appears only if the route
        // passes the request's URL and hash unchanged to each definition manager.
        var url = new Uri("https://tenant.endpointhealth.svc-vendor.example/agents.json");
        var securityDefinitions = new List<WindowsSecurityAgentDefinition>();
        var managementDefinitions = new List<WindowsSecurityAgentDefinition>();
        var aiDefinitions = new List<AiAgentDefinition>();
        service.SecurityDefinitions.GetRemoteDefinitions(url, "sha").Returns(securityDefinitions);
        service.ManagementDefinitions.GetRemoteDefinitions(url, "sha").Returns(managementDefinitions);
        service.AiDefinitions.GetRemoteDefinitions(url, "sha").Returns(aiDefinitions);
        // Each scanner stub is keyed on the very list instance its manager returns. List equality
        // is by reference, so the two empty lists stay distinct, and each label shows which
        // manager's definitions were scanned.
        service.Scanner.GetActiveSecurityAgents(securityDefinitions).Returns(new[] { new Agent("defender", "4.18", true) });
        service.Scanner.GetActiveSecurityAgents(managementDefinitions).Returns(new[] { new Agent("intune", "1.9", true) });
        service.AiAgents.GetAgentsForUser(aiDefinitions, Arg.Any<string>()).Returns(new[] { new AiAgent("copilot", "1.0") });

        var response = await Call<GetActiveAgentsRequest, GetActiveAgentsResponse>("get_active_security_agents",
            new GetActiveAgentsRequest { CustomAgentsUrl = url, CustomAgentsSha256 = "sha" });

        Assert.Equal("defender", response.SecurityAgents.Single().ProductLabel);
        Assert.Equal("intune", response.ManagementAgents.Single().ProductLabel);
        Assert.Equal("copilot", response.AiAgents.Single().ApiLabel);
    }

    [Fact]
    public async Task PipeHealthAnswersEveryProbe()
    {
        // The probe connects through a fresh NamedPipeConnectionFactory rather than the fixture's
        // client. The second probe shows the host keeps answering after the first probe's
        // connection closes.
        var probe = new NamedPipeHealthProbe(new NamedPipeConnectionFactory(), new SerializeService());

        Assert.True(await probe.CheckHealthAsync(CancellationToken.None));
        Assert.True(await probe.CheckHealthAsync(CancellationToken.None));
    }

    [Fact]
    public async Task ValidateSignatureRejectsBadBase64()
    {
        // The reply carries the base64 format error, and it needs no registration made by this
        // test.
        var response = await Call<ValidateSignatureRequest, ValidateSignatureResponse>("validate_signature",
            new ValidateSignatureRequest { ApplicationKey = AKey, UserKey = UKey, SignatureBase64 = "not base64!", SignedPayloadBase64 = "AA==" });

        Assert.False(response.IsValid);
        Assert.Equal("Bad format for base64 parameter", response.ErrorMessage);
    }

    [Fact]
    public async Task ValidateSignatureAcceptsOnlyTheUserKeysSignature()
    {
        const string ukey = "DUUKEY00000000000002";
        var payload = Encoding.UTF8.GetBytes("signed");
        // This registers a second user key under AKey, separate from the UKey that
        // RegisterSignGetCompkeyAndCleanup cleans up.
        await client.Register(AKey, ukey, CompKey, false);
        var signed = await client.SignPayload(AKey, ukey, payload);

        async Task<bool> IsValid(string signature, byte[] signedPayload) =>
            (await Call<ValidateSignatureRequest, ValidateSignatureResponse>("validate_signature", new ValidateSignatureRequest
            { ApplicationKey = AKey, UserKey = ukey, SignatureBase64 = signature, SignedPayloadBase64 = Convert.ToBase64String(signedPayload) })).IsValid;

        // Validation passes only for the user key's signature over the same bytes. A changed
        // payload fails, and so does the computer key's signature over the right payload.
        Assert.True(await IsValid(signed.UserSignatureBase64, payload));
        Assert.False(await IsValid(signed.UserSignatureBase64, Encoding.UTF8.GetBytes("forged")));
        Assert.False(await IsValid(signed.ComputerSignatureBase64, payload));
    }

    /// <summary>
    /// The replies of the authenticator key routes, whose types are internal to the library.
    /// </summary>
    [DataContract]
    private class Reply
    {
        [DataMember]
        public string PublicKey { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }

    private async Task<TResponse> Call<TRequest, TResponse>(string route, TRequest request)
        where TRequest : class where TResponse : class
    {
        // Each route listens on its own pipe, named with a fixed prefix followed by the route. One
        // connection carries exactly one request and one reply, then is disposed.
        using var connection = await service.Client.SecureConnectAsync("com.melmerex.dha." + route);
        await connection.Send(request);
        return await connection.Receive<TResponse>();
    }

    /// <summary>
    /// TPM and software keys sign the SHA-256 of the payload's SHA-256.
    /// </summary>
    private static bool SignedBy(string publicKeyPem, byte[] payload, string signatureBase64)
    {
        // No curve is given here, because ImportFromPem takes the curve from the key.
        using var key = ECDsa.Create();
        key.ImportFromPem(publicKeyPem);
        // VerifyHash uses the digest as given and does not hash again, so the payload is hashed
        // twice here to match the signers. A single hash would fail every check.
        return key.VerifyHash(SHA256.HashData(SHA256.HashData(payload)), Convert.FromBase64String(signatureBase64), DSASignatureFormat.Rfc3279DerSequence);
    }

    private static async Task<T> Eventually<T>(Func<T> read)
    {
        // This makes up to 51 reads, 100 ms apart. The filter lets failed attempts 0 through 49
        // retry, and the exception from attempt 50 escapes to the caller.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                return read();
            }
            catch (Exception) when (attempt < 50)
            {
                await Task.Delay(100);
            }
        }
    }
}
