/*
 * Fills the dependency-injection container for the Linux health and registration services: one
 * extension method registers process, platform, health, firewall, Wi-Fi, TPM, registration, RPC
 * and request-handler services as singletons, mostly through factory lambdas. Two inputs are
 * computed right away during registration: SHA-256 fingerprints of certificates embedded in the
 * assembly, which go to the server certificate service, and security agent definitions read from
 * an embedded resource. The package manager implementation depends on the detected Linux family,
 * and the security agent scanner depends on whether the definitions loaded. Factories run only
 * when a service is first resolved, so the chain's order need not follow dependency order.
 */
using ObmeLia.Configuration;
using LanteLor.Services;
using ObmeLia.Communication;
using ObmeLia.Communication.Handlers;
using ObmeLia.Communication.Rpc;
using ObmeLia.Health;
using ObmeLia.Health.Agents;
using ObmeLia.Health.Firewall;
using ObmeLia.Linux.Health;
using ObmeLia.Package;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Package;
using ObmeLia.Web;
using ObmeLia.WiFi;
using WelsaTra.Utilities.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ObmeLia.Logging;
using ILog = ObmeLia.Logging.ILog;
using LogManager = ObmeLia.Logging.LogManager;

namespace LanteLor.Extensions;

internal static class ServiceCollectionExtensions
{
    /// <summary>
    /// Static logger, used only to report a failed load of the embedded security agent definitions.
    /// </summary>
    private static readonly ILog _logger = LogManager.GetLogger(nameof(ServiceCollectionExtensions));
    
    /// <summary>
    /// Returns the same collection so callers can keep chaining; throws BadImageFormatException
    /// from the certificate step before any service is added if no pinned certificate is embedded.
    /// </summary>
    public static IServiceCollection RegisterServices(this IServiceCollection services)
    {
        // Built once and shared by the single FirewallService instance; the list order is the
        // order in which FirewallService receives the implementations.
        List<IFirewall> firewallImplementations =
        [
            new Ufw(),
            new Firewalld(),
            new Iptables()
        ];
        // Computed now rather than inside a factory, so a binary without embedded certificates
        // fails at startup instead of at the first HTTPS call.
        HashSet<string> pinnedCertificateShas = GetPinnedCertificates();

        // Registered outside the chain but on the same collection, so the scanners and health
        // services below resolve whichever manager is picked here: apt-based unless the platform
        // is in the Fedora or Red Hat family, then rpm-based.
        if (PlatformDetection.IsNotFedoraOrRedHatFamily)
        {
            services.AddSingleton<IPackageManagerService>(sp => new AptPackageManagerService(sp.GetRequiredService<IProcessService>()));
        }
        else
        {
            services.AddSingleton<IPackageManagerService>(sp => new RpmPackageManagerService(sp.GetRequiredService<IProcessService>()));
        }

        // Each factory runs at most once per built provider, the first time its service or a
        // dependent is resolved; a lambda that asks for a service registered further down still
        // works because lookup happens at resolve time.
        return services
        .AddSingleton<IProcessService>(_ => new ProcessService())
        .AddSingleton<IEncryptionService>(sp => new LuksEncryptionService(sp.GetRequiredService<IProcessService>()))
        .AddSingleton<IDmiDecodeService>(sp => new DmiDecodeService(sp.GetRequiredService<IProcessService>()))
        .AddSingleton<IServerCertificateService>(_ => new ServerCertificateService(pinnedCertificateShas))
        .AddSingleton<ISerializeService>(_ => new SerializeService())
        .AddSingleton<IProcessInfoService>(_ => new ProcessInfoService())
        .AddSingleton<IBaseHTTPClient>(sp => new ValnovanHTTPClient(sp.GetRequiredService<ISerializeService>(), sp.GetRequiredService<IServerCertificateService>(), null, null, sp.GetRequiredService<IProcessInfoService>(), sp.GetRequiredService<IProcessService>()))
        .AddSingleton<IConfigurationService, ConfigurationService>()
        .AddSingleton<IPlatformService>(_ => new PlatformService())
        .AddSingleton<IConnectionService>(sp => new ConnectionService(sp.GetRequiredService<IProcessService>()))
        .AddSingleton<IFirewallService>(_ => new FirewallService(firewallImplementations))
        .AddSingleton<IHashingService>(_ => new HashingService())
        .AddSingleton<IHealthDataCache>(_ => new HealthDataCache())
        .AddSingleton<IWiFiService>(sp => new WiFiService(sp.GetRequiredService<IHashingService>(), sp.GetRequiredService<IProcessService>()))
        .AddSingleton<WiFiScanner>(sp => new WiFiScanner(wiFiService: sp.GetRequiredService<IWiFiService>(), healthDataCache: sp.GetRequiredService<IHealthDataCache>(), timer: new TimerAdapter()))
        .AddSingleton<ILocalDataService>(_ => new LocalDataService())
        .AddSingleton<IUserService>(sp => new UserService(sp.GetRequiredService<ILocalDataService>()))
        .AddSingleton<IFilesystemService>(_ => new FilesystemService())
        .AddSingleton<ITpmConnector>(_ => new TpmConnector())
        .AddSingleton<ITpmService>(sp => new TpmService(sp.GetRequiredService<IConfigurationService>(), sp.GetRequiredService<ILocalDataService>(), sp.GetRequiredService<IKeyStorageService>()))
        .AddSingleton<IKeyStorageService>(sp => new KeyStorageService("/etc/opt/valnovan/valnovan-desktop/keys", sp.GetRequiredService<IFilesystemService>()))
        .AddSingleton<IECDsaConnector>(_ => new ECDsaConnector())
        .AddSingleton<IHashingService>(_ => new HashingService())
        .AddSingleton<ISoftwareEncryptionService>(_ => new SoftwareEncryptionService())
        .AddSingleton<IRegistrationService>(sp =>
        {
            // The TPM service, key storage, ECDSA connector, hashing and software encryption
            // services it receives are the same singletons the other services get.
            return new RegistrationService(tpmConnector: sp.GetRequiredService<ITpmConnector>(),
                tpmService: sp.GetRequiredService<ITpmService>(),
                keyStorageService: sp.GetRequiredService<IKeyStorageService>(),
                eCDsaConnector: sp.GetRequiredService<IECDsaConnector>(),
                hashingService: sp.GetRequiredService<IHashingService>(),
                softwareEncryptionService: sp.GetRequiredService<ISoftwareEncryptionService>());
        })
        .RegisterSecurityAgentService()
        .AddSingleton<IHealthInformationService>(sp =>
        {
            // The two security agent services come from RegisterSecurityAgentService; on a failed
            // definition load the scanner resolved here is the empty implementation.
            return new LinuxHealthInformationService(dmiDecodeService: sp.GetRequiredService<IDmiDecodeService>(),
                luksEncryptionService: sp.GetRequiredService<IEncryptionService>(),
                processService: sp.GetRequiredService<IProcessService>(),
                platformService: sp.GetRequiredService<IPlatformService>(),
                firewallService: sp.GetRequiredService<IFirewallService>(),
                healthDataCache: sp.GetRequiredService<IHealthDataCache>(),
                wiFiService: sp.GetRequiredService<IWiFiService>(),
                userService: sp.GetRequiredService<IUserService>(),
                tpmConnector: sp.GetRequiredService<ITpmConnector>(),
                securityAgentScanner: sp.GetRequiredService<ISecurityAgentScanner<LinuxSecurityAgentDefinition>>(),
                securityAgentDefinitionManager: sp.GetRequiredService<ISecurityAgentDefinitionManager<LinuxSecurityAgentDefinition>>());
        })
        .AddSingleton<IRpcConnectionFactory>(sp =>
        {
            // Depends on ISessionLogoutStorageService, which is registered a few entries later;
            // the lazy lookup makes that order harmless.
            return new ShimmedRpcConnectionFactory(registrationService: sp.GetRequiredService<IRegistrationService>(),
                sessionLogoutStorageService: sp.GetRequiredService<ISessionLogoutStorageService>());
        })
        .AddSingleton<IRpcClientService>(sp =>
        {
            // Shares the one connection factory, so all RPC clients use the same registration and
            // logout storage instances.
            return new RpcClientService(rpcConnectionFactory: sp.GetRequiredService<IRpcConnectionFactory>());
        })
        .AddSingleton<ISessionLogoutStorageService>(sp =>
        {
            // Its configuration service is the same ConfigurationService singleton used by TPM and
            // the health reporter.
            return new SessionLogoutStorageService(configurationService: sp.GetRequiredService<IConfigurationService>());
        })
        .AddSingleton<IDeviceHealthReporter>(sp =>
        {
            // The retry policy is created once, when this singleton is first built, and then
            // reused for every report.
            return new DeviceHealthReporter(healthInformationService: sp.GetRequiredService<IHealthInformationService>(),
                httpClient: sp.GetRequiredService<IBaseHTTPClient>(),
                serializeService: sp.GetRequiredService<ISerializeService>(),
                configurationService: sp.GetRequiredService<IConfigurationService>(),
                rpcClientService: sp.GetRequiredService<IRpcClientService>(),
                sessionLogoutStorageService: sp.GetRequiredService<ISessionLogoutStorageService>(),
                healthReportRetryPolicy: ResilienceUtilities.GetHealthReportRetryPolicy());
        })
        .AddSingleton<IUriHandler>(sp =>
        {
            // One HttpHandler instance backs all four handlers below, so they all reach the same
            // device health reporter.
            return new HttpHandler(deviceHealthReporter: sp.GetRequiredService<IDeviceHealthReporter>());
        })
        .AddSingleton<AliveHandler>(sp =>
        {
            // Unlike the other three handlers, this one takes the serializer instead of the
            // process service.
            return new AliveHandler(handler: sp.GetRequiredService<IUriHandler>(),
                connectionService: sp.GetRequiredService<IConnectionService>(),
                processInfoService: sp.GetRequiredService<IProcessInfoService>(),
                serializeService: sp.GetRequiredService<ISerializeService>());
        })
        .AddSingleton<ReportHandler>(sp =>
        {
            // The report, secure report and register handlers are built with the same set of
            // dependencies.
            return new ReportHandler(handler: sp.GetRequiredService<IUriHandler>(),
                connectionService: sp.GetRequiredService<IConnectionService>(),
                processInfoService: sp.GetRequiredService<IProcessInfoService>(),
                processService: sp.GetRequiredService<IProcessService>());
        })
        .AddSingleton<SecureReportHandler>(sp =>
        {
            return new SecureReportHandler(handler: sp.GetRequiredService<IUriHandler>(),
                connectionService: sp.GetRequiredService<IConnectionService>(),
                processInfoService: sp.GetRequiredService<IProcessInfoService>(),
                processService: sp.GetRequiredService<IProcessService>());
        })
        .AddSingleton<RegisterHandler>(sp =>
        {
            return new RegisterHandler(handler: sp.GetRequiredService<IUriHandler>(),
                connectionService: sp.GetRequiredService<IConnectionService>(),
                processInfoService: sp.GetRequiredService<IProcessInfoService>(),
                processService: sp.GetRequiredService<IProcessService>());
        })
        .AddSingleton<DhaPackageRemovalScanner>(sp =>
        {
            // Gets its own TimerAdapter, separate from the one given to WiFiScanner.
            return new DhaPackageRemovalScanner(sp.GetRequiredService<IPackageManagerService>(), new TimerAdapter());
        })
        .AddSingleton<ISqliteDbService>(_ => new SqliteDbService())
        .AddSingleton<IQualysManifestVersionsService>(sp => new QualysManifestVersionsService(sqliteDb: sp.GetRequiredService<ISqliteDbService>()));
    }

    /// <summary>
    /// Registers the definition manager and, depending on whether the embedded definitions load,
    /// either the real Linux scanner or the empty scanner.
    /// </summary>
    private static IServiceCollection RegisterSecurityAgentService(this IServiceCollection services)
    {
        // The manager factory below captures this variable, not its current value, so the
        // reassignment in the try block is what the manager sees when it is first resolved.
        List<LinuxSecurityAgentDefinition> securityAgentDefinitions = [];
        // Created directly, not taken from the container, and shared between the immediate
        // resource load and the definition manager.
        LinuxSecurityAgentConfigService agentConfigReader = new(resourceService:new ResourceService(), serializeService: new SerializeService());
        services.AddSingleton<ISecurityAgentDefinitionManager<LinuxSecurityAgentDefinition>>(sp =>
            {
                return new LinuxSecurityAgentDefinitionManager(httpClient: sp.GetRequiredService<IBaseHTTPClient>(),
                    retryPolicy: ResilienceUtilities.GetSecurityAgentDefinitionsRetryPolicy(),
                    hashingService: sp.GetRequiredService<IHashingService>(),
                    embeddedAgentDefinitions: securityAgentDefinitions,
                    securityAgentConfigService: agentConfigReader);
            }
        );
        // The manager is registered before this try, so it exists on both paths; only the scanner
        // registration differs.
        try
        {
            var securityAgentsUri = new Uri("/LanteLor/Resources/security.agents.json");
            // Materialised with ToList so the captured list is fully loaded before any factory
            // reads it.
            securityAgentDefinitions = agentConfigReader.LoadFromResource(securityAgentsUri).ToList();
        }
        catch (Exception ex)
        {
            // On failure the definition manager, registered above, has no default definitions, and
            // the scanner falls back to an empty implementation.
            _logger.Error("Unable to load security agents from executable, a compile time error has occurred.", ex);
            // Type-based registration; the container constructs the empty scanner itself.
            return services.AddSingleton<ISecurityAgentScanner<LinuxSecurityAgentDefinition>,
                EmptySecurityAgentScanner<LinuxSecurityAgentDefinition>>();
        }

        return services.AddSingleton<ISecurityAgentScanner<LinuxSecurityAgentDefinition>>(sp =>
            {
                // The same package manager singleton is passed both directly and to the versions
                // retrievers.
                return new LinuxSecurityAgentScanner(processService: sp.GetRequiredService<IProcessService>(),
                    packageManagerService: sp.GetRequiredService<IPackageManagerService>(),
                    approvedPackageBasePaths: Constants.Linux.SecurityAgents.ApprovedBasePaths,
                    versionsRetrievers: GetVersionsRetrievers(
                        packageManagerService: sp.GetRequiredService<IPackageManagerService>(),
                        qualysManifestVersionsService: sp.GetRequiredService<IQualysManifestVersionsService>()));
            }
        );
    }

    /// <summary>
    /// Builds a fresh dictionary on each call; since it is only called from the scanner factory,
    /// that happens once per provider. The single entry is keyed by a string name.
    /// </summary>
    private static Dictionary<string, ILinuxVersionsRetriever> GetVersionsRetrievers(
        IPackageManagerService packageManagerService, IQualysManifestVersionsService qualysManifestVersionsService) => new()
    {
        {
            "QualysVersionsRetriever",
            new QualysCloudAgentVersionsRetriever(qualysManifestVersionsService: qualysManifestVersionsService,
                packageManagerService: packageManagerService)
        }

    };

    /// <summary>
    /// This method locates the pinned certificate SHAs that are embedded into the binary.
    /// </summary>
    /// <returns>Returns the list of pinned certificate SHAs</returns>
    private static HashSet<string> GetPinnedCertificates()
    {
        // Resources are read from the assembly containing this code, so certificates must be
        // embedded in this project.
        var assembly = Assembly.GetExecutingAssembly();
        // A case-insensitive substring match on the resource name picks out the certificates;
        // resources like "Res.PinnedCACerts.root.cer" and "res.pinnedcacerts.x.der" both match.
        var pinnedCertificateResourceNames = assembly.GetManifestResourceNames()
            .Where(f => f.Contains("pinnedcacerts", StringComparison.OrdinalIgnoreCase));

        // Collecting into a HashSet collapses duplicates, so the same certificate embedded twice
        // gives one fingerprint.
        HashSet<string> certificateShas = new HashSet<string>(pinnedCertificateResourceNames.Select(resourcePath =>
        {
            Stream? stream = assembly.GetManifestResourceStream(resourcePath);
            // A resource whose stream is unavailable yields null here and is dropped by the Where
            // filter below instead of failing the whole load.
            if (stream == null)
            {
                return null;
            }

            byte[] pinnedCertificateBytes;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Copying through a MemoryStream turns a resource stream of any length into the
                // byte array the certificate constructor needs.
                stream.CopyTo(memoryStream);
                pinnedCertificateBytes = memoryStream.ToArray();
            }

            // Bytes that are not a parseable certificate throw here, and the exception propagates
            // out of RegisterServices.
            X509Certificate2 pinnedCertificate = new X509Certificate2(pinnedCertificateBytes);

            // calculate the certificate fingerprint
            using SHA256 sha256 = SHA256.Create();
            // The hash covers the certificate's raw encoded bytes, not a file wrapper around them.
            var hashBytes = sha256.ComputeHash(pinnedCertificate.RawData);
            // Gives uppercase hex pairs joined by hyphens, for example bytes 0x0A, 0xFF become
            // "0A-FF"; a 32-byte SHA-256 digest becomes a 95-character string.
            return BitConverter.ToString(hashBytes);
        }).Where(s => s != null)!);

        // An empty set, whether no resource matched or every stream was null, is treated as a
        // damaged binary and stops startup.
        return certificateShas.Count == 0 ? throw new BadImageFormatException("Pinned certificates are missing. Possible binary corruption?") : certificateShas;
    }
}
