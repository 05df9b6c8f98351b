using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using ObmeLia.Communication;
using ObmeLia.Health.Identifiers;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using ObmeLia.Web;
using Polly.Retry;

namespace ObmeLia.Health
{
    /// <summary>
    /// Runs the health checks of <see cref="IHealthInformationService"/> into a report and posts
    /// reports to the endpoint health service, signed with the registered keys through the crypto
    /// service when asked. Posts are retried on network and server errors; a report the service
    /// does not accept throws <see cref="HttpRequestException"/>.
    /// </summary>
    public class DeviceHealthReporter : IDeviceHealthReporter
    {
        private static readonly ILog logger = LogManager.GetLogger<DeviceHealthReporter>();

        private readonly IHealthInformationService _healthInformationService;
        private readonly IBaseHTTPClient _httpClient;
        private readonly ISerializeService _serializeService;
        private readonly IConfigurationService _configurationService;
        private readonly IRpcClientService _rpcClientService;
        private readonly ISessionLogoutStorageService _sessionLogoutStorageService;
        private readonly AsyncRetryPolicy<HttpResponseMessage> _healthReportRetryPolicy;

        public DeviceHealthReporter(IHealthInformationService healthInformationService, IBaseHTTPClient httpClient,
            ISerializeService serializeService, IConfigurationService configurationService,
            IRpcClientService rpcClientService, ISessionLogoutStorageService sessionLogoutStorageService,
            AsyncRetryPolicy<HttpResponseMessage> healthReportRetryPolicy)
        {
            _healthInformationService = healthInformationService;
            _httpClient = httpClient;
            _serializeService = serializeService;
            _configurationService = configurationService;
            _rpcClientService = rpcClientService;
            _sessionLogoutStorageService = sessionLogoutStorageService;
            _healthReportRetryPolicy = healthReportRetryPolicy;
        }

        public Task<DeviceHealthReportResult> ReportHealthData(Uri requestUri, IHealthCheckData data)
        {
            return Post(requestUri, data);
        }

        public Task<DeviceHealthReportResult> ReportSecureHealthPayload(Uri requestUri, FenroTor payload)
        {
            return Post(requestUri, payload);
        }

        public Task<DeviceHealthReportResult> ReportSseSecurePayload(Uri requestUri, SseSecurePayload payload)
        {
            return Post(requestUri, payload);
        }

        public Task<DeviceHealthReportResult> GenerateAndPostSecurePayload<TSignatures>(Uri requestUri,
            TSignatures signatures, byte[] serializedPayloadBytes) where TSignatures : class
        {
            // The signed bytes travel Base64-encoded, so re-serializing cannot change what the
            // signatures cover.
            return Post(requestUri, new SecurePayload<TSignatures>(Convert.ToBase64String(serializedPayloadBytes), signatures));
        }

        public async Task<IHealthCheckData> PerformHealthCheck(string transactionId = "", bool checkForOsUpdates = false,
            CommunicationScheme communicationScheme = null, string httpOrigin = null, string browserFilename = null,
            string browserProcessOwner = null, string browserProcessUserSid = null, string desktopSessionKey = null,
            string browserProcessLookupTiming = null, string browserProcessInfoLookupTiming = null,
            string browserProcessUserSidLookupTiming = null, Uri customAgentsUrl = null, string customAgentsSha256 = null)
        {
            var his = _healthInformationService;
            // The browser lookup timings arrive as strings; null or unparsable values become 0.
            var durations = new HealthCheckDurations
            {
                CallingProcessPid = ParseMillis(browserProcessLookupTiming),
                BrowserInfo = ParseMillis(browserProcessInfoLookupTiming),
                CallingUid = ParseMillis(browserProcessUserSidLookupTiming)
            };
            // The abbreviated check sets the start timestamp and writes into the same durations
            // object, so the totals cover both parts.
            var data = PerformAbbreviatedHealthCheck(durations);
            data.TransactionId = transactionId;
            data.CommunicationScheme = communicationScheme;
            data.HttpOrigin = httpOrigin;
            data.IndividualHealthCheckDurations = durations;

            // The += adds to the OS version time already recorded by the abbreviated check.
            data.IsOperatingSystemUpToDate = await MeasureAsync(() => his.IsOperatingSystemUpToDate(checkForOsUpdates), ms => durations.OsVersion += ms);
            bool usedRealTimePasswordCheck = false;
            // The local receives the out value inside the lambda and is read once Measure returns.
            data.IsPasswordSet = Measure(() => his.IsPasswordSet(out usedRealTimePasswordCheck, browserProcessOwner), ms => durations.Password = ms);
            data.UsedRealTimePasswordCheck = usedRealTimePasswordCheck;
            data.IsBiometricEnabled = await MeasureAsync(his.IsBiometricEnabled, ms => durations.Biometrics = ms);
            var encryption = Measure(his.GetEncryptionStatus, ms => durations.Encryption = ms);
            data.IsEncryptionEnabled = encryption.IsEnabled;
            data.IsEncryptionSupported = encryption.IsSupported;
            data.IsFirewallEnabled = Measure(his.IsFirewallEnabled, ms => durations.Firewall = ms);
            data.SecurityAgents = await MeasureAsync(() => his.GetSecurityAgents(customAgentsUrl, customAgentsSha256), ms => durations.SecurityAgentsTotal = ms);
            data.IsScreenLockEnabled = Measure(his.IsScreenLockEnabled, ms => durations.LockScreen = ms);
            data.SecondsBeforeScreenLock = his.SecondsBeforeScreenLock();
            data.IsVirtualMachine = Measure(his.IsVirtualMachine, ms => durations.VirtualMachine = ms);
            data.DomainName = Measure(his.GetDomainDnsName, ms => durations.DomainName = ms);
            data.NetFrameworkVersion = his.GetNetFrameworkVersion();

            // A null Intune result leaves both Intune fields null.
            var intuneIds = Measure(his.GetIntuneId, ms => durations.IntuneId = ms);
            // DomainSid and ComputerSid read DomainName and HostName, so this block must follow
            // the checks that set them.
            data.Identifiers = new HealthCheckIdentifiers
            {
                MachineGuid = Measure(his.GetMachineGuid, ms => durations.MachineGuid = ms),
                DomainSid = Measure(() => his.GetDomainSid(data.DomainName, data.HostName), ms => durations.DomainSid = ms),
                ComputerSid = Measure(() => his.GetComputerSid(data.HostName), ms => durations.ComputerSid = ms),
                UserSid = Measure(his.GetCurrentUserSid, ms => durations.UserSid = ms),
                IntuneId = intuneIds?.IntuneId,
                FoundIntuneIdentifiers = intuneIds?.FoundIntuneIds,
                AmpGuid = Measure(his.GetAmpGuid, ms => durations.AmpGuid = ms),
                WorkspaceOneClientId = Measure(his.GetWorkspaceOneClientId, ms => durations.WorkspaceOneClientId = ms),
                WindowsComputerSystemProductId = Measure(his.GetComputerSystemProductId, ms => durations.WindowsComputerSystemProductId = ms),
                CrowdstrikeAgentId = Measure(his.GetCrowdstrikeAgentId, ms => durations.CrowdstrikeAgentId = ms)
            };

            data.WiFiFingerprint = Measure(() => his.GetWiFiFingerprint(browserProcessOwner), ms => durations.WiFiFingerprint = ms);
            data.WiFiFingerprintIncludesBssid = his.GetWiFiFingerprintIncludesBssid();
            data.WiFiFingerprintAgeSeconds = his.GetWiFiFingerprintAgeSeconds();
            data.CalriLiaHealthReport = await his.GetCalriLiaHealthReport();
            // BrowserInfo adds to the info lookup timing the caller passed in.
            data.BrowserProcessInfo = new HealthCheckBrowserProcessInfo(
                Measure(() => his.GetBrowserSignatureInfo(browserFilename), ms => durations.BrowserInfo += ms),
                browserProcessUserSid);
            data.BluetoothStatus = await MeasureAsync(his.GetBluetoothStatus, ms => durations.BluetoothStatus = ms);
            data.IsWindowsServer = Measure(his.IsWindowsServer, ms => durations.IsWindowsServer = ms);
            data.IsMdmDevice = Measure(his.IsMdmDevice, ms => durations.IsMdmDevice = ms);
            data.InstalledNetRuntimes = Measure(his.GetInstalledNetRuntimes, ms => durations.InstalledNetRuntimes = ms);
            data.SystemConfiguration = new HealthCheckSystemConfiguration();
            data.UserConfiguration = new HealthCheckUserConfiguration();

            // The end time is set again, so the length covers the full check. For example, a 1.5 s
            // check gives 1500.
            data.HealthCheckEndTimestamp = DateTime.UtcNow;
            data.HealthCheckLengthMillis = (data.HealthCheckEndTimestamp - data.HealthCheckStartTimestamp).TotalMilliseconds;
            return data;
        }

        public IHealthCheckData PerformAbbreviatedHealthCheck()
        {
            return PerformAbbreviatedHealthCheck(new HealthCheckDurations());
        }

        /// <summary>
        /// The checks that identify the device and its platform, which every report carries.
        /// </summary>
        private HealthCheckData PerformAbbreviatedHealthCheck(HealthCheckDurations durations)
        {
            var his = _healthInformationService;
            // The start time is taken first, so the length includes every check.
            var data = new HealthCheckData { HealthCheckStartTimestamp = DateTime.UtcNow };
            data.DeviceId = Measure(his.GetUniqueSystemId, ms => durations.DeviceId = ms);
            data.ValnovanClientVersion = his.GetApplicationVersion();
            data.OperatingSystem = his.GetOperatingSystem();
            data.OSEdition = his.GetOperatingSystemEdition();
            var osVersion = Measure(his.GetOperatingSystemVersion, ms => durations.OsVersion = ms);
            // A null version leaves both OS version fields null.
            data.OSVersion = osVersion?.API();
            data.OSVersionHumanReadable = osVersion?.HumanReadable();
            data.OSBuildVersion = his.GetOperatingSystemBuildVersion();
            data.DistroName = his.GetDistroName();
            data.DeviceName = Measure(his.GetDeviceName, ms => durations.DeviceName = ms);
            data.HostName = Measure(his.GetHostName, ms => durations.HostName = ms);
            data.SupportsHardwareSecurity = Measure(his.GetSupportsHardwareSecurity, ms => durations.SupportsHardwareSecurity = ms);
            data.IndividualHealthCheckDurations = durations;
            data.HealthCheckEndTimestamp = DateTime.UtcNow;
            data.HealthCheckLengthMillis = (data.HealthCheckEndTimestamp - data.HealthCheckStartTimestamp).TotalMilliseconds;
            return data;
        }

        public async Task<DeviceHealthReportResult> SignAndReportHealthData(Uri requestUri, HealthCheckData unsignedHealthData,
            string akey, string ukey)
        {
            return await SignAndPost(requestUri, unsignedHealthData, akey, ukey);
        }

        public async Task<DeviceHealthReportResult> SignAndReportHeartbeatData(Uri requestUri, HeartbeatData unsignedHeartbeatData)
        {
            var identifiers = unsignedHeartbeatData.ReportingIdentifiers;
            // Missing identifiers pass null keys to the signer.
            return await SignAndPost(requestUri, unsignedHeartbeatData, identifiers?.AKey, identifiers?.UKey);
        }

        /// <summary>
        /// Makes (or finds) the user and computer keys, then reports the health data with their
        /// public halves, signed with them.
        /// </summary>
        public async Task<DeviceHealthReportResult> RegisterAndReportHealthData(Uri requestUri,
            HealthCheckData unsignedHealthData, string akey, string ukey, string compkey, bool isComputerPublicKeyMissing)
        {
            // Registration runs before signing because the signing keys may not exist until it
            // does. Its durations are recorded only when the data carries a durations object.
            var registration = await _rpcClientService.Register(akey, ukey, compkey, isComputerPublicKeyMissing);
            if (unsignedHealthData.IndividualHealthCheckDurations != null)
            {
                unsignedHealthData.IndividualHealthCheckDurations.RegistrationUserKeypairCreation = registration.UserKeypairCreationDuration;
                unsignedHealthData.IndividualHealthCheckDurations.CompkeyEncryption = registration.CompkeyEncryptionDuration;
            }
            var registrationData = new RegistrationData(unsignedHealthData.TransactionId, registration.UserPublicKey,
                registration.ComputerPublicKey, compkey, ukey, akey, unsignedHealthData);
            logger.Info("Keys registered, reporting them to the service");
            return await SignAndPost(requestUri, registrationData, akey, ukey);
        }

        private async Task<DeviceHealthReportResult> SignAndPost<T>(Uri requestUri, T unsignedData, string akey, string ukey)
        {
            var payloadBytes = _serializeService.WriteObjectToArray(unsignedData);
            // The user and computer signatures both cover these same bytes.
            var signed = await _rpcClientService.SignPayload(akey, ukey, payloadBytes);
            var signatures = new FenroTorSignatures
            {
                UserSignature = signed.UserSignatureBase64,
                ComputerSignature = signed.ComputerSignatureBase64
            };
            return await GenerateAndPostSecurePayload(requestUri, signatures, payloadBytes);
        }

        private async Task<DeviceHealthReportResult> Post<T>(Uri requestUri, T payload)
        {
            // Every attempt posts the same payload; the response is disposed once it has been
            // read.
            using var response = await _healthReportRetryPolicy.ExecuteAsync(() => _httpClient.PostJson(requestUri, payload));
            // A non-success status after the retries throws HttpRequestException, so a returned
            // result always has Success true.
            response.EnsureSuccessStatusCode();
            var body = await response.Content.ReadAsByteArrayAsync();
            // An empty body gives no reply and a null AvailableUpdateVersion.
            var reply = body.Length > 0 ? _serializeService.ReadObjectFromBytes<HealthReportResponse>(body) : null;
            logger.Info($"Reported to {requestUri.Host}: {(int)response.StatusCode}");
            return new DeviceHealthReportResult
            {
                Success = response.IsSuccessStatusCode,
                StatusCode = response.StatusCode,
                ReasonPhrase = response.ReasonPhrase,
                AvailableUpdateVersion = reply?.AvailableUpdate
            };
        }

        private static T Measure<T>(Func<T> check, Action<double> recordMillis)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return check();
            }
            finally
            {
                // Recorded in finally, so a check that throws still records its time before the
                // exception propagates.
                recordMillis(stopwatch.Elapsed.TotalMilliseconds);
            }
        }

        private static async Task<T> MeasureAsync<T>(Func<Task<T>> check, Action<double> recordMillis)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return await check();
            }
            finally
            {
                recordMillis(stopwatch.Elapsed.TotalMilliseconds);
            }
        }

        private static double ParseMillis(string millis)
        {
            // Parsed with this machine's culture, so "12.5" parses only where "." is the decimal
            // separator. Null, empty or unparsable values give 0.
            return double.TryParse(millis, NumberStyles.Float, CultureInfo.CurrentCulture, out var value) ? value : 0;
        }
    }
}
