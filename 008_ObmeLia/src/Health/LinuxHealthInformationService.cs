/*
 * Answers health-check queries on Linux by delegating to injected services and shell commands, and
 * returns fixed values for checks with no Linux source here. Commands that can fail are wrapped so
 * that errors are logged and a default comes back instead, such as "linux", an empty version,
 * false or null. Wi-Fi readings come from the shared health data cache. Security agents are found
 * in two steps: definitions are downloaded first, then handed to the scanner, which reports the
 * ones that are running.
 */
using ObmeLia.Configuration;
using ObmeLia.Enums;
using ObmeLia.Health.Identifiers;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.WiFi;

namespace ObmeLia.Health;

public class LinuxHealthInformationService : IHealthInformationService
{
    private static readonly ILog _logger = LogManager.GetLogger<LinuxHealthInformationService>();
    private readonly IDmiDecodeService _dmiDecodeService;
    private readonly IEncryptionService _luksEncryptionService;
    private readonly IProcessService _processService;
    private readonly IPlatformService _platformService;
    private readonly IFirewallService _firewallService;
    private readonly IHealthDataCache _healthDataCache;
    private readonly IWiFiService _wiFiService;
    private readonly IUserService _userService;
    private readonly ITpmConnector _tpmConnector;
    private readonly ISecurityAgentDefinitionManager<LinuxSecurityAgentDefinition> _securityAgentDefinitionManager;
    private readonly ISecurityAgentScanner<LinuxSecurityAgentDefinition> _securityAgentScanner;

    public LinuxHealthInformationService(IDmiDecodeService dmiDecodeService, IEncryptionService luksEncryptionService,
        IProcessService processService, IPlatformService platformService,
        IFirewallService firewallService, IHealthDataCache healthDataCache,
        IWiFiService wiFiService, IUserService userService, ITpmConnector tpmConnector,
        ISecurityAgentScanner<LinuxSecurityAgentDefinition> securityAgentScanner,
        ISecurityAgentDefinitionManager<LinuxSecurityAgentDefinition> securityAgentDefinitionManager)
    {
        _dmiDecodeService = dmiDecodeService;
        _luksEncryptionService = luksEncryptionService;
        _processService = processService;
        _platformService = platformService;
        _firewallService = firewallService;
        _healthDataCache = healthDataCache;
        _wiFiService = wiFiService;
        _userService = userService;
        _tpmConnector = tpmConnector;
        _securityAgentScanner = securityAgentScanner;
        _securityAgentDefinitionManager = securityAgentDefinitionManager;
    }

    /// <summary>
    /// The DMI system UUID serves as the unique system ID and also as the machine GUID, so both
    /// report the same value.
    /// </summary>
    public string GetUniqueSystemId() => _dmiDecodeService.SystemUuid;

    public string GetOperatingSystem() => "linux";

    public string? GetOperatingSystemEdition() => null;

    /// <summary>
    /// A null distro version becomes an empty string, and an exception also yields a version
    /// wrapping an empty string, so this never returns null.
    /// </summary>
    public IWindowsVersion? GetOperatingSystemVersion()
    {
        try
        {
            return new LinuxVersion(_platformService.DistroVersion ?? "");
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to obtain OS version", ex);
            return new LinuxVersion("");
        }
    }

    public string? GetOperatingSystemBuildVersion() => null;

    public string GetDistroName()
    {
        string? distroName = null;
        try
        {
            distroName = _platformService.DistroName;
        }
        catch (Exception e)
        {
            _logger.Error("Failed to obtain OS distro name", e);
        }
        // The name is lowercased; a null, empty or failed lookup falls back to "linux".
        return !string.IsNullOrEmpty(distroName) ? distroName.ToLower() : "linux";
    }

    /// <summary>
    /// Always reports up to date, whether or not an online check is requested.
    /// </summary>
    public async Task<bool> IsOperatingSystemUpToDate(bool checkOnline) => await Task.FromResult(true);

    public string GetApplicationName() => "Valnovan Device Health";

    public string? GetApplicationVersion()
    {
        var assemblyVersion = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
        if (assemblyVersion == null)
        {
            _logger.Error("Error: unable to get assembly version");
            return null;
        }
        return $"{assemblyVersion.Major}.{assemblyVersion.Minor}.{assemblyVersion.Build}";
    }

    public string? GetDeviceName() => Environment.MachineName;
    
    /// <summary>
    /// The out flag is always false. A non-root browser owner is checked alone, while an empty or
    /// root owner falls back to every logged-in user. An empty users output returns true, and any
    /// exception returns false.
    /// </summary>
    public bool? IsPasswordSet(out bool usedRealtimeCheck, string? browserProcessOwner = null)
    {
        usedRealtimeCheck = false;
        try
        {
            string[] usernames;
            if (!string.IsNullOrEmpty(browserProcessOwner) && browserProcessOwner != "root")
            {
                _logger.Debug($"Using username of browser owner ({browserProcessOwner}) for password check");
                usernames = [browserProcessOwner];
            }
            else
            {
                _logger.Debug($"Using logged in users for password check");
                var loggedInUsers = _processService.RunCommandGetOutput("users", "", true).Trim();
                if (string.IsNullOrEmpty(loggedInUsers))
                {
                    _logger.Error("Failed to get password status: `users` returned empty string. Failing open");
                    return true;
                }
                // users prints one name per session, so names repeat; "u1 u1 u2" becomes u1 and u2
                // before passwd runs.
                usernames = loggedInUsers.Split().Distinct().ToArray();
            }
            foreach (var username in usernames)
            {
                var result = _processService.RunCommandGetOutput("/usr/bin/passwd", $"--status \"{username}\"", true);
                // Each name is checked in turn, and the first one whose output contains the exact
                // name followed by " NP" ends the loop with false.
                if (result.Contains($"{username} NP")) // NP means password not set
                {
                    return false;
                }
            }
            return true;
        }
        catch (Exception e)
        {
            _logger.Error("Failed to obtain password status", e);
            return false;
        }
    }

    public bool? IsPasswordSet(string? browserProcessOwner = null) => IsPasswordSet(out _, browserProcessOwner);

    public async Task<bool> IsBiometricEnabled() => await Task.FromResult(false);

    /// <summary>
    /// Support is always reported; only the enabled flag comes from the LUKS service.
    /// </summary>
    public EncryptionStatus GetEncryptionStatus()
        => new EncryptionStatus(
            isEnabled: _luksEncryptionService.IsEnabled(),
            isSupported: true);

    public bool IsFirewallEnabled() => _firewallService.IsFirewallEnabled();

    /// <summary>
    /// The custom URL and SHA-256 are passed to the definition manager, and its result goes
    /// straight to the scanner.
    /// </summary>
    public async Task<IEnumerable<Agent>?> GetSecurityAgents(Uri? customAgentsUrl, string? customAgentsSha256)
    {
        var definitions =
            await _securityAgentDefinitionManager.DownloadDefinitions(customAgentsUrl, customAgentsSha256);
        return await _securityAgentScanner.GetActiveSecurityAgents(definitions);
    }

    /// <summary>
    /// Screen lock is always reported as disabled, with zero seconds before lock.
    /// </summary>
    public bool IsScreenLockEnabled() => false;

    public int SecondsBeforeScreenLock() => 0; // off

    /// <summary>
    /// -v limits detection to virtual machines and -q suppresses output, so exit code 0 means a VM
    /// was found; any other code or an exception gives false.
    /// </summary>
    public bool IsVirtualMachine()
    {
        try
        {
            var exitCode = _processService.RunCommandGetExitCode("systemd-detect-virt", "-v -q");
            return exitCode == 0;
        }
        catch (Exception ex)
        {
            _logger.Error("Error running systemd-detect-virt", ex);
            return false;
        }
    }

    public string? GetDomainDnsName() => Environment.UserDomainName;

    public string? GetHostName() => System.Net.Dns.GetHostName();

    public string? GetMachineGuid() => _dmiDecodeService.SystemUuid;

    /// <summary>
    /// Windows identifiers such as SIDs and management or agent IDs have no Linux source here and
    /// return null.
    /// </summary>
    public string? GetDomainSid(string domainName, string hostName) => null;

    public string? GetComputerSid(string hostName) => null;

    public string? GetCurrentUserSid() => null;

    public IntuneIdWithAllFoundIds? GetIntuneId() => null;

    public string? GetAmpGuid() => null;

    public string? GetWorkspaceOneClientId() => null;

    public string? GetNetFrameworkVersion() => Environment.Version.ToString();

    /// <summary>
    /// Combines the cached Wi-Fi networks with a salt obtained for the given user name; a failure
    /// in any of the three steps logs and returns null.
    /// </summary>
    public IEnumerable<string>? GetWiFiFingerprint(string userName)
    {
        try
        {
            var wifiNetworks = _healthDataCache.WiFiNetworks;
            var salt = _userService.GetAndStoreSalt(userName);
            return _wiFiService.GenerateFingerprint(wifiNetworks, salt);
        }
        catch (Exception e)
        {
            _logger.Error("Error generating WiFiFingerprint", e);
            return null;
        }
    }

    public bool GetWiFiFingerprintIncludesBssid() => _healthDataCache.WiFiFingerprintIncludesBssid;

    /// <summary>
    /// Null when the cache has no update time. The age uses local time, and Convert.ToInt32 rounds
    /// ties to even, so 90.5 seconds gives 90 and 91.5 gives 92; an age beyond the int range
    /// throws.
    /// </summary>
    public int? GetWiFiFingerprintAgeSeconds()
    {
        var lastUpdated = _healthDataCache.WiFiFingerprintLastUpdated;
        if (!lastUpdated.HasValue) {
            return null;
        }
        var timeFromLastUpdatedToNow = (DateTime.Now - _healthDataCache.WiFiFingerprintLastUpdated)!.Value;
        return Convert.ToInt32(timeFromLastUpdatedToNow.TotalSeconds);
    }

    public Task<CalriLiaHealthReport?> GetCalriLiaHealthReport() => Task.FromResult(new CalriLiaHealthReport()!);

    /// <summary>
    /// The file name is ignored and the info is always built with false.
    /// </summary>
    public HealthCheckBrowserProcessSignatureInfo GetBrowserSignatureInfo(string browserFilename)
        => new HealthCheckBrowserProcessSignatureInfo(false);

    /// <summary>
    /// Hardware security support means exactly TPM availability as the connector reports it.
    /// </summary>
    public bool GetSupportsHardwareSecurity()
    {
        return _tpmConnector.IsTpmAvailable();
    }
    
    /// <summary>
    /// Bluetooth state is not read; the API string for Unknown is always returned.
    /// </summary>
    public Task<string> GetBluetoothStatus() => Task.FromResult(Enums.BluetoothStatus.Unknown.ToApiString());

    public bool IsWindowsServer() => false;

    public bool IsMdmDevice() => false;

    public Guid? GetComputerSystemProductId() => null;

    public string? GetCrowdstrikeAgentId() => null;

    public IEnumerable<string> GetInstalledNetRuntimes() => new List<string>();
}
