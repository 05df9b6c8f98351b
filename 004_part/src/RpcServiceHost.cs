/*
 * Hosts the crypto service's RPC server. The constructor hands the registration, session logout,
 * desktop authenticator signing and encryption, system, agent scanning, agent definition, AI
 * agent, encryption state and configuration services to a route factory. It then builds the server
 * from the resulting routes, the connection factory and the cancellation source. Start and Stop
 * only forward to that server and add no state of their own.
 */
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Communication.Rpc;
using ObmeLia.Communication.Rpc.Handlers;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Health;
using ObmeLia.Extensions;
using ObmeLia.Health.Agents;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ObmeLia.Health.Agents.AiAgents;
using ObmeLia.Configuration;
using ObmeLia.Configuration.Agents.AiAgents;
using System.Threading;
// ReSharper disable LocalizableElement

public class RpcServiceHost
{
    private readonly RpcServer rpcServer;
    readonly static ILog swlog = LogManager.GetLogger<RpcServiceHost>();

    public RpcServiceHost(IRpcConnectionFactory rpcConnectionFactory, 
        CancellationTokenSource cts, 
        IRegistrationService registrationService,
        ISessionLogoutStorageService sessionLogoutService,
        IDesktopAuthenticatorSigningService desktopAuthenticatorSigningService,
        IDesktopAuthenticatorEncryptionService desktopAuthenticatorEncryptionService,
        ISystemService systemService,
        IServiceController serviceController,
        IWmiService wmiService, 
        IRegistryService registryService,
        ISecurityAgentScanner<WindowsSecurityAgentDefinition> securityAgentScanner,
        IAgentDefinitionManager<WindowsSecurityAgentDefinition> agentDefinitionManager,
        IAgentDefinitionManager<WindowsSecurityAgentDefinition> legacyAgentDefinitionManager,
        IAiAgentService aiAgentService,
        IAgentDefinitionManager<AiAgentDefinition> aiAgentDefinitionManager,
        IEncryptionStateService encryptionStateService,
        IConfigurationService configurationService
        )
    {
        // Routes are built once, at construction, so the handler set stays fixed for this host's
        // lifetime. The two Windows security agent definition managers have the same type, so
        // swapping the current and legacy arguments would still compile but would wire them the
        // wrong way round.
        var rpcServerRoutes = CryptoServiceRouteFactory.Create(registrationService, sessionLogoutService, desktopAuthenticatorSigningService, desktopAuthenticatorEncryptionService, systemService, securityAgentScanner, agentDefinitionManager, legacyAgentDefinitionManager, aiAgentService, aiAgentDefinitionManager, encryptionStateService, configurationService);
        // The cancellation source is passed on as received, so the caller and the server share the
        // same instance.
        this.rpcServer = new RpcServer(rpcConnectionFactory, cts, rpcServerRoutes);
    }

    public void Start()
    {
        rpcServer.Start();
    }

    public void Stop()
    {
        rpcServer.Stop();
    }
}
