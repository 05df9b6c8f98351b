using System.IO.Pipes;
using NSubstitute;
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Communication.Rpc;
using ObmeLia.Configuration;
using ObmeLia.Configuration.Agents.AiAgents;
using ObmeLia.Health;
using ObmeLia.Health.Agents;
using ObmeLia.Health.Agents.AiAgents;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using Redux;
using Security.Windows.Tests.Library;
using WelsaTra.Utilities.Services;

namespace Security.Windows.Tests.Service;

/// <summary>
/// The service's RPC host with its key services wired as OnStart wires them, serving its route
/// table on this machine's named pipes. The TPM stand-in plays the device, an in-memory registry
/// the service's registry, substitutes the key storage provider (CNG), the Windows agent scanners and definitions, and the pipes skip the Windows peer checks (PipesWithoutPeerChecks).
/// </summary>
public class ServiceHost : IDisposable
{
    public readonly string StoragePath = Path.Combine(Path.GetTempPath(), "svc-keys-" + Guid.NewGuid());
    public readonly IStore<AppState> Store = new Store<AppState>(reducer: AppReducer.ReduceAppState, initialState: new AppState());
    public readonly IEncryptionStateService Wmi = Substitute.For<IEncryptionStateService>();
    public readonly ISecurityAgentScanner<WindowsSecurityAgentDefinition> Scanner = Substitute.For<ISecurityAgentScanner<WindowsSecurityAgentDefinition>>();
    public readonly IAgentDefinitionManager<WindowsSecurityAgentDefinition> SecurityDefinitions = Substitute.For<IAgentDefinitionManager<WindowsSecurityAgentDefinition>>();
    public readonly IAgentDefinitionManager<WindowsSecurityAgentDefinition> ManagementDefinitions = Substitute.For<IAgentDefinitionManager<WindowsSecurityAgentDefinition>>();
    public readonly IAiAgentService AiAgents = Substitute.For<IAiAgentService>();
    public readonly IAgentDefinitionManager<AiAgentDefinition> AiDefinitions = Substitute.For<IAgentDefinitionManager<AiAgentDefinition>>();
    public readonly IECDsaConnector KeyStorageProvider = Substitute.For<IECDsaConnector>();
    public readonly IRegistrationService RegistrationService;
    public readonly IRpcConnectionFactory Client;
    private readonly RpcServiceHost host;

    public ServiceHost()
    {
        Environment.SetEnvironmentVariable("TPM2LIB_SOFTWARE_TPM", "1");
        var registryService = new FakeRegistryService();
        var configurationService = new ConfigurationService(new ProcessService(), registryService, null);
        var stateStore = new PersistentStateStore(new KeyStorageService(StoragePath, new FilesystemService()), LogManager.GetLogger<PersistentStateStore>());
        var tpmConnector = new TpmConnector();
        var tpmService = new TpmService(configurationService, new LocalDataService(registryService), stateStore);
        var softwareEncryptionService = new SoftwareEncryptionService();
        RegistrationService = new RegistrationService(tpmConnector, tpmService, stateStore, KeyStorageProvider, new HashingService(), softwareEncryptionService);
        new RegistrationHandler(RegistrationService, stateStore, new FilesystemService()).PerformInitializationRegistration(StoragePath);

        var pipes = new PipesWithoutPeerChecks();
        var serializeService = new SerializeService();
        host = new RpcServiceHost(
            new RpcConnectionFactory(pipes, serializeService, ResilienceUtilities.GetRpcConnectionRetryPolicy()),
            new CancellationTokenSource(),
            RegistrationService,
            new SessionLogoutStorageService(configurationService),
            new RemoteKeyProvider(tpmConnector, tpmService, stateStore, softwareEncryptionService),
            new LocalKeyProvider(tpmConnector, tpmService, stateStore, softwareEncryptionService),
            Substitute.For<ISystemService>(),
            null, null, registryService, Scanner, SecurityDefinitions, ManagementDefinitions, AiAgents, AiDefinitions,
            new EncryptionStatusService(Store, Wmi),
            configurationService);
        host.Start();
        Client = new RpcConnectionFactory(pipes, serializeService, ResilienceUtilities.GetRpcConnectionRetryPolicy());
    }

    public void Dispose()
    {
        host.Stop();
        Directory.Delete(StoragePath, true);
    }

    /// <summary>
    /// The service's pipes without the pipe ACL and the Windows checks of the peer process (its
    /// signature and SID), which need Win32 calls.
    /// </summary>
    private class PipesWithoutPeerChecks : INamedPipeService
    {
        public Task<INamedPipeConnection> SecureConnectAsync(string pipeName) => new NamedPipeConnectionFactory().ConnectToPipeAsync(pipeName);

        public async Task<INamedPipeConnection> WaitForSecureConnectionAsync(string pipeName, CancellationToken cancellationToken)
        {
            var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            await server.WaitForConnectionAsync(cancellationToken);
            return new NamedPipeConnection(server);
        }
    }
}
