/*
 * Gathers facts about the local Windows machine: OS build and edition, whether it runs under a
 * known hypervisor vendor, hardware and machine identifiers, service state and service process
 * details, installed .NET runtimes, Entra join status and Windows Hello availability. Most lookups
 * go through injected wrappers for WMI, Win32, Marshal, process launching and the consent
 * verifier. One dsregcmd /status run is shared through a lazy background task. The first
 * GetEntraJoinStatus call and every Hello eligibility check read that cached output, while later
 * Entra calls rerun the command. Many methods catch exceptions, log them and return a fallback
 * such as false, empty or null.
 */
using Windows.Security.Credentials.UI;
using Windows.Security.Cryptography;
using static ObmeLia.Configuration.Constants;
using ObmeLia.Enums;
using ObmeLia.Extensions;
using ObmeLia.Health.Identifiers;
using ObmeLia.Logging;
using ObmeLia.Utilities.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace ObmeLia.Utilities.Services
{
    [ExcludeFromCodeCoverage]
    public class SystemService : ISystemService
    {
        private static readonly ILog logger = LogManager.GetLogger<SystemService>();

        private const string MACHINE_GUID_REGISTRY = @"SOFTWARE\Microsoft\Cryptography";
        /// <summary>
        /// Local-machine WMI namespace path used by every WMI query in this class.
        /// </summary>
        private const string SCOPE_CIMV2 = @"\\.\root\cimv2";

        private readonly IMarshalWrapper MarshalWrapper;
        private readonly IWin32Wrapper Win32Wrapper;
        private readonly IWmiService WmiService;
        private readonly IProcessService ProcessService;
        private readonly IUserConsentVerifierWrapper UserConsentVerifier;

        /// <summary>
        /// Holds a single background dsregcmd /status run. Lazy creates the task only once, even
        /// under concurrent first access, and the task's result or fault is cached for every later
        /// await.
        /// </summary>
        private readonly Lazy<Task<string>> _dsregCmdTask;
        /// <summary>
        /// 0 until a GetEntraJoinStatus call claims the cached dsregcmd output, then 1 for good.
        /// Interlocked.Exchange lets exactly one caller see 0.
        /// </summary>
        private int _dsRegCmdCacheConsumed;

        public SystemService(IMarshalWrapper marshalWrapper, IWin32Wrapper win32Wrapper, IWmiService wmiService, IProcessService processService, IUserConsentVerifierWrapper userConsentVerifier, bool initializeDsregCmdCache = false)
        {
            MarshalWrapper = marshalWrapper;
            Win32Wrapper = win32Wrapper;
            WmiService = wmiService;
            ProcessService = processService;
            UserConsentVerifier = userConsentVerifier;

            // Only the factory is stored here. Nothing runs until Value is first read, and
            // Task.Run keeps the process launch off the reading thread.
            _dsregCmdTask = new Lazy<Task<string>>(() => Task.Run(() => RunDsregCmd()));

            if (initializeDsregCmdCache)
            {
                // Reading Value starts dsregcmd in the background now, so its output may already
                // be ready when the first Entra or Hello query asks for it.
                _ = _dsregCmdTask.Value;
            }
        }

        public string GetDeviceFamilyVersion()
        {
            return Windows.System.Profile.AnalyticsInfo.VersionInfo.DeviceFamilyVersion;
        }

        public bool IsVirtualMachine()
        {
            try
            {
                var isVirtualMachine = false;
                // Checks the hypervisor flag first, so a physical machine without one returns
                // false without a WMI query.
                if (!Win32Wrapper.GetIsHypervisorPresent())
                {
                    return isVirtualMachine;
                }

                var scopes = WmiService.RetrieveValuesFromWmi(SCOPE_CIMV2, "Select Manufacturer, Model From Win32_ComputerSystem", new List<string> { "Manufacturer", "Model" });
                var (manufacturer, model) = (string.Empty, string.Empty);
                // Requires exactly one Win32_ComputerSystem row containing both keys. No rows,
                // several rows or a missing key all give false.
                if (scopes?.Count != 1 ||
                    !scopes[0].TryGetValue("Manufacturer", out manufacturer) ||
                    !scopes[0].TryGetValue("Model", out model))
                {
                    return isVirtualMachine;
                }

                // Works for self-hosted VMs but not Azure VDIs
                if (new List<string> { "Amazon EC2", "VMware", "innotek", "Parallels" }.Any(s => manufacturer.Contains(s, StringComparison.OrdinalIgnoreCase)))
                {
                    // Vendor names match as case-insensitive substrings, so a manufacturer such as
                    // "VMware, Inc." counts as a VM.
                    isVirtualMachine = true;
                }
                else if (
                    manufacturer == "Microsoft Corporation" &&
                    // Azure VMs
                    model == "Virtual Machine"
                )
                {
                    // Unlike the vendor list, this branch and the Google one use exact,
                    // case-sensitive equality on both fields. Manufacturer "Microsoft Corporation"
                    // with model "Virtual Machine" is true, while the same manufacturer with any
                    // other model stays false.
                    isVirtualMachine = true;
                }
                else if (manufacturer == "Google" && model == "Google Compute Engine")
                {
                    isVirtualMachine = true;
                }
                return isVirtualMachine;
            }
            catch (Exception e)
            {
                // Errors from the wrappers are logged and reported, then control falls through to
                // return false.
                logger.ErrorAndReport("Got exception checking VM status", e);
            }
            return false;
        }

        /// <summary>
        /// Registry64 reads the 64-bit view of HKLM, so a 32-bit process still sees the native key
        /// instead of the WOW6432Node copy.
        /// </summary>
        public string GetMachineGuid(IRegistryService registryService) => registryService.RetrieveSubKeyRegistryValue(
            Microsoft.Win32.RegistryHive.LocalMachine,
            Microsoft.Win32.RegistryView.Registry64,
            MACHINE_GUID_REGISTRY,
            "MachineGuid"
        );

        /// <summary>
        /// The argument works as a cache: a non-empty value is returned unchanged without touching
        /// WMI. Otherwise the WMI value is used only when exactly one processor row comes back.
        /// With zero rows, several rows (for example two sockets) or an exception, the passed-in
        /// null or empty value is returned.
        /// </summary>
        public string GetProcessorId(string processorId)
        {
            if (!string.IsNullOrEmpty(processorId))
                return processorId;

            try
            {
                var scopes = WmiService.RetrieveValuesFromWmi(SCOPE_CIMV2, "Select ProcessorId From Win32_processor", new List<string> { "ProcessorId" });
                if ((scopes != null && scopes.Count == 1))
                {
                    scopes[0].TryGetValue("ProcessorId", out processorId);
                }
            }
            catch (Exception e)
            {
                logger.ErrorAndReport("Error trying to query processor id", e);
            }

            return processorId;
        }
        public string GetSystemPublisherId()
        {
            Windows.System.Profile.SystemIdentificationInfo systemIdInfo = Windows.System.Profile.SystemIdentification.GetSystemIdForPublisher();
            // A Source of None means the platform offers no publisher-scoped ID, which is reported
            // as an empty string. Otherwise the ID bytes are hex-encoded, two characters per byte.
            if (systemIdInfo.Source == Windows.System.Profile.SystemIdentificationSource.None)
            {
                return "";
            }
            else
            {
                return CryptographicBuffer.EncodeToHexString(systemIdInfo.Id);
            }
        }

        public bool IsServiceRunning(string serviceName)
        {
            bool isServiceRunning;
            try
            {
                var serviceController = new ServiceController(serviceName);
                // StartPending counts as running, so a service that is still starting is not
                // reported as down. A missing service or an access failure surfaces as an
                // exception and becomes false.
                isServiceRunning = serviceController.Status == ServiceControllerStatus.Running ||
                    serviceController.Status == ServiceControllerStatus.StartPending;
            }
            catch (Exception e)
            {
                logger.ErrorAndReport($"Error checking if service {serviceName} is running", e);
                isServiceRunning = false;
            }
            return isServiceRunning;
        }

        public bool DoesServiceExist(string serviceName)
        {
            bool doesServiceExist;
            try
            {
                // Compares the service key name, not the display name, using ordinal
                // case-sensitive equality against every service the SCM lists.
                doesServiceExist = Array.Exists(ServiceController.GetServices(), s => s.ServiceName == serviceName);
            }
            catch (Exception e)
            {
                logger.ErrorAndReport($"Error checking if service {serviceName} exists", e);
                doesServiceExist = false;
            }
            return doesServiceExist;
        }

        public string GetDisableServiceCommand(string serviceName)
        {
            // Only builds cmd.exe text and executes nothing. With &&, the CONFIG step runs only if
            // SC STOP succeeds. The space after "START=" is required by sc.exe syntax.
            return "SC STOP " + serviceName + " && SC CONFIG " + serviceName + " START= DISABLED";
        }

        public string GetEnableServiceCommand(string serviceName)
        {
            // Steps run in the opposite order from disabling: the start type is set to auto first,
            // and the service is started only if that succeeds.
            return "SC CONFIG " + serviceName + " START= AUTO && SC START " + serviceName;
        }

        public string RetrieveOperatingSystemCaption()
        {
            string operatingSystemCaption = "";
            try
            {
                var scopes = WmiService.RetrieveValuesFromWmi(SCOPE_CIMV2, "Select Caption From Win32_OperatingSystem", new List<string> { "Caption" });
                // Anything but exactly one OS row gives an empty caption. A WMI exception is only
                // logged as a warning, and the empty default is returned.
                if (scopes == null || scopes.Count != 1) return operatingSystemCaption;
                else scopes[0].TryGetValue("Caption", out operatingSystemCaption);
            }
            catch (Exception e)
            {
                logger.Warn("Encountered an error when retrieving operating system caption", e);
            }
            return operatingSystemCaption;
        }

        public bool IsWindowsServer()
        {
            // RtlGetVersion reads OSVersionInfoSize to tell which structure layout it was given,
            // so it must be set to the struct's size before the call.
            var productInfo = new OSVERSIONINFOEXW { OSVersionInfoSize = MarshalWrapper.SizeOf(typeof(OSVERSIONINFOEXW)) };
            var result = Win32Wrapper.RtlGetVersion(ref productInfo);
            // RtlGetVersion returns an NTSTATUS, where 0 means success. Any other status throws
            // instead of guessing the product type.
            if (result != 0)
            {
                throw new InvalidOperationException("RtlGetVersion returned non-zero");
            }
            // Domain controllers count as servers. Every other product type, such as a
            // workstation, gives false.
            return productInfo.ProductType == ProductType.Server ||
                productInfo.ProductType == ProductType.DomainController;
        }

        public bool Is64BitOperatingSystem() => Environment.Is64BitOperatingSystem;

        public string GetWindowsDirectory()
        {
            const uint MAX_PATH = 260u;
            var sb = new StringBuilder((int)MAX_PATH);
            // GetWindowsDirectory returns the number of characters copied on success (for example
            // 10 for "C:\Windows"), 0 on failure, or the required size when the buffer is too
            // small. A result above MAX_PATH therefore means the path did not fit.
            var len = Win32Wrapper.GetWindowsDirectory(sb, MAX_PATH);
            if (len == 0)
            {
                throw new Win32Exception(MarshalWrapper.GetLastWin32Error());
            }
            else if (len > MAX_PATH)
            {
                throw new Win32Exception("GetWindowsDirectory result exceeds MAX_PATH");
            }

            return sb.ToString();
        }

        public Guid? GetComputerSystemProductId()
        {
            const string uuidKeyName = "UUID";

            // There is no try block here, so a WMI exception reaches the caller. Only the first
            // row is used even if several come back.
            var computerSystemProductScopes = WmiService.RetrieveValuesFromWmi(SCOPE_CIMV2, "Select UUID From Win32_ComputerSystemProduct", new List<string> { uuidKeyName });

            var computerSystemProductScope = computerSystemProductScopes?.FirstOrDefault();

            if (computerSystemProductScope == null)
            {
                logger.Warn("No results returned from ComputerSystemProduct Query");
                return null;
            }

            if (!computerSystemProductScope.TryGetValue(uuidKeyName, out var computerSystemProductUuidStr))
            {
                logger.Warn("No UUID Key present in ComputerSystemProduct results");
                return null;
            }

            // A missing row, a missing key or an unparsable UUID each log a message and return
            // null, so callers must handle a null Guid.
            if (!Guid.TryParse(computerSystemProductUuidStr, out var computerSystemProductUuid))
            {
                logger.Error($"UUID Key present in ComputerSystemProduct query, but not a valid Guid: {computerSystemProductUuidStr}");
                return null;
            }

            return computerSystemProductUuid;
        }

        public ServiceProcessInfo GetServiceProcessInfo(string serviceName)
        {
            // Every handle and buffer starts at Zero and is filled through ref by the helpers.
            // This lets the finally block release exactly what was acquired before any step threw.
            var scmHandlePtr = IntPtr.Zero;
            var serviceHandlePtr = IntPtr.Zero;
            var statusPtr = IntPtr.Zero;
            var cfgPtr = IntPtr.Zero;

            ServiceProcessInfo output = null;
            try
            {
                GetServiceHandle(serviceName, ref scmHandlePtr, ref serviceHandlePtr);
                var status = GetServiceStatus(serviceHandlePtr, ref statusPtr);
                var config = GetServiceConfig(serviceHandlePtr, ref cfgPtr);
                output = new ServiceProcessInfo
                {
                    ProcessId = status.dwProcessId,
                    ServiceStartName = config.lpServiceStartName
                };
            }
            finally
            {
                // Buffers are freed first, then the service handle, then the SCM handle that was
                // used to open it. Zero pointers from steps that never ran are skipped.
                CleanupBufferPtr(statusPtr);
                CleanupBufferPtr(cfgPtr);
                CleanupServiceHandlePtr(serviceHandlePtr);
                CleanupServiceHandlePtr(scmHandlePtr);
            }

            return output;
        }

        public IEnumerable<string> GetInstalledNetRuntimes()
        {
            var typeDescriptions = new List<string>();

            try
            {
                // Each output line loses its bracketed install path. For example,
                // "Microsoft.NETCore.App 1.2.3 [C:\dotnet\shared]" becomes "Microsoft.NETCore.App
                // 1.2.3".
                var dotnetOutput = ProcessService.RunCommandGetOutput("dotnet", "--list-runtimes");
                using var stringReader = new StringReader(dotnetOutput);
                string line;

                while ((line = stringReader.ReadLine()) != null)
                {
                    // The lazy .+? stops at the first closing bracket, and the leading space is
                    // part of the match, so no trailing space is left behind.
                    var regex = @"( \[.+?\])";
                    var typeDescription = Regex.Replace(line, regex, string.Empty);
                    typeDescriptions.Add(typeDescription);
                }
            }
            catch (Win32Exception w32)
            {
                // A Win32Exception is logged only at debug level. In both catch paths the list
                // returned holds whatever lines were added before the failure, usually none.
                logger.Debug("Win32Exception was raised when retrieving installed .NET runtimes; dotnet is likely not installed", w32);
            }
            catch (Exception e)
            {
                logger.Warn($"Encountered an exception when retrieving installed .NET runtimes.", e);
            }

            return typeDescriptions;
        }

        public EntraIdentifiers GetEntraJoinStatus()
        {
            try
            {
                string dsregcmdOutput;

                // Only the first caller takes the cached output and may block here until the
                // background run finishes. Every later call runs dsregcmd synchronously, so it
                // gets current status.
                if (Interlocked.Exchange(ref _dsRegCmdCacheConsumed, 1) == 0)
                {
                    dsregcmdOutput = _dsregCmdTask.Value.GetAwaiter().GetResult();
                }
                else
                {
                    dsregcmdOutput = RunDsregCmd();
                }

                // A null output means dsregcmd.exe could not be launched, which is treated the
                // same as not joined.
                if (dsregcmdOutput is null)
                    return null;

                // The marker text must match exactly, including the spaces around the colon. Only
                // letter case is ignored.
                if (!dsregcmdOutput.Contains("AzureAdJoined : YES", StringComparison.OrdinalIgnoreCase))
                    return null;

                var tenantIdMatch = Regexes.Entra.TenantId.Match(dsregcmdOutput);
                var deviceIdMatch = Regexes.Entra.DeviceId.Match(dsregcmdOutput);

                // A join without both IDs is reported once and treated as not joined, rather than
                // returning half-filled identifiers.
                if (!tenantIdMatch.Success || !deviceIdMatch.Success)
                {
                    logger.WarnAndReport($"Entra join status was detected, but was missing identifiers. Tenant found: {tenantIdMatch.Success}, device found: {deviceIdMatch.Success}");
                    return null;
                }

                // Guid.Parse throws if a captured value is not a GUID. That exception lands in the
                // catch below, is logged at info level, and the method returns null.
                var tenantId = System.Guid.Parse(tenantIdMatch.Groups[1].Value);
                var deviceId = System.Guid.Parse(deviceIdMatch.Groups[1].Value);

                return new EntraIdentifiers
                {
                    TenantId = tenantId,
                    DeviceId = deviceId
                };
            }
            catch (Exception e)
            {
                logger.Info($"Unable to detect Entra join status", e);
            }

            return null;
        }

        public async Task<BiometricsEnrollmentStatus> GetBiometricsEnrollmentStatus()
        {
            BiometricsEnrollmentStatus biometricsEnrollmentStatus;

            // The availability value picks the result. Available maps to Enrolled.
            // DeviceNotPresent and NotConfiguredForUser depend on dsregcmd eligibility. Every
            // other value is cast numerically, giving the BiometricsEnrollmentStatus member with
            // the same underlying number.
            UserConsentVerifierAvailability userConsentVerifierStatus = await UserConsentVerifier.CheckAvailabilityAsync();

            switch (userConsentVerifierStatus)
            {
                case UserConsentVerifierAvailability.Available:
                    biometricsEnrollmentStatus = BiometricsEnrollmentStatus.Enrolled;
                    break;

                case UserConsentVerifierAvailability.DeviceNotPresent:
                case UserConsentVerifierAvailability.NotConfiguredForUser:
                    bool? isDeviceEligible = await IsDeviceEligibleForHello();

                    SystemService.logger.Debug($"Windows Hello device eligibility: {isDeviceEligible}");

                    // An unknown eligibility (null) is treated like ineligible, so true gives
                    // NotEnrolled and both false and null give Unsupported.
                    biometricsEnrollmentStatus = isDeviceEligible ?? false
                        ? BiometricsEnrollmentStatus.NotEnrolled
                        : BiometricsEnrollmentStatus.Unsupported;
                    break;

                case UserConsentVerifierAvailability.DeviceBusy:
                case UserConsentVerifierAvailability.DisabledByPolicy:
                default:
                    biometricsEnrollmentStatus = (BiometricsEnrollmentStatus)userConsentVerifierStatus;
                    break;
            }

            SystemService.logger.Debug($"Biometric availability status: {userConsentVerifierStatus}");

            return biometricsEnrollmentStatus;
        }

        /// <summary>
        /// Returns true or false from the DeviceEligible field. It returns null when dsregcmd could
        /// not run, the field is absent, or reading failed. It always awaits the shared lazy task,
        /// so repeated calls reuse one dsregcmd output.
        /// </summary>
        private async Task<bool?> IsDeviceEligibleForHello()
        {
            try
            {
                var dsregcmdOutput = await _dsregCmdTask.Value;
                if (dsregcmdOutput is null)
                    return null;

                var match = Regexes.HelloStatus.DeviceEligible.Match(dsregcmdOutput);
                if (!match.Success)
                {
                    logger.Info("Windows Hello DeviceEligible field not found in dsregcmd output");
                    return null;
                }

                // Compares the first capture group to "YES" ignoring case. Any other value, such
                // as "NO", is false.
                return match.Groups[1].Value.Equals("YES", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                logger.Warn($"Unable to determine Windows Hello device eligibility", e);
            }

            // default for bool? is null, so an exception counts as unknown eligibility.
            return default;
        }

        private string RunDsregCmd()
        {
            try
            {
                // The executable is addressed by its full System32 path instead of relying on a
                // PATH search.
                var dsregcmdPath = Path.Combine(SystemUtilities.GetSystem32Path(), "dsregcmd.exe");
                return ProcessService.RunCommandGetOutput(dsregcmdPath, "/status");
            }
            catch (Win32Exception)
            {
                logger.Debug("Command 'dsregcmd.exe' not found");
                return null;
            }
        }

        private void GetServiceHandle(string serviceName, ref IntPtr scmHandlePtr, ref IntPtr serviceHandlePtr)
        {
            // The handle is written to the ref parameter before it is checked. If OpenService then
            // fails, the caller's finally block can still close the SCM handle.
            scmHandlePtr = Win32Wrapper.OpenSCManagerW(null, null, 4u);
            if (scmHandlePtr == IntPtr.Zero)
            {
                throw new Win32Exception(MarshalWrapper.GetLastWin32Error());
            }

            serviceHandlePtr = Win32Wrapper.OpenService(scmHandlePtr, serviceName, Win32Constants.SERVICE_QUERY_CONFIG | Win32Constants.SERVICE_QUERY_STATUS);
            if (serviceHandlePtr == IntPtr.Zero)
            {
                throw new Win32Exception(MarshalWrapper.GetLastWin32Error());
            }
        }

        private SERVICE_STATUS_PROCESS GetServiceStatus(IntPtr serviceHandlePtr, ref IntPtr serviceStatusPtr)
        {
            // This is the first half of a two-call pattern: a zero-length buffer is expected to
            // fail with ERROR_INSUFFICIENT_BUFFER and report the needed size. Any other last-error
            // value throws.
            Win32Wrapper.QueryServiceStatusEx(serviceHandlePtr, Win32Constants.SC_STATUS_PROCESS_INFO, serviceStatusPtr, 0, out var actualBytesNeeded);
            var error = MarshalWrapper.GetLastWin32Error();
            if (error != Win32Constants.ERROR_INSUFFICIENT_BUFFER)
            {
                throw new Win32Exception(error);
            }

            // Assigned through ref immediately, so the caller frees the buffer even if the second
            // query fails.
            serviceStatusPtr = MarshalWrapper.AllocHGlobal(actualBytesNeeded);
            if (!Win32Wrapper.QueryServiceStatusEx(serviceHandlePtr, Win32Constants.SC_STATUS_PROCESS_INFO, serviceStatusPtr, actualBytesNeeded, out _))
            {
                throw new Win32Exception(MarshalWrapper.GetLastWin32Error());
            }

            var status = new SERVICE_STATUS_PROCESS();
            MarshalWrapper.PtrToStructure(serviceStatusPtr, status);
            return status;
        }

        private QUERY_SERVICE_CONFIG GetServiceConfig(IntPtr serviceHandlePtr, ref IntPtr serviceConfigPtr)
        {
            // The config buffer holds the struct plus the strings it points to, so its size must
            // come from this sizing call rather than from the struct's own size. The same error
            // rule as the status query applies.
            Win32Wrapper.QueryServiceConfig(serviceHandlePtr, serviceConfigPtr, 0, out var actualBytesNeeded);
            var error = MarshalWrapper.GetLastWin32Error();
            if (error != Win32Constants.ERROR_INSUFFICIENT_BUFFER)
            {
                throw new Win32Exception(error);
            }

            serviceConfigPtr = MarshalWrapper.AllocHGlobal(actualBytesNeeded);
            if (!Win32Wrapper.QueryServiceConfig(serviceHandlePtr, serviceConfigPtr, actualBytesNeeded, out _))
            {
                throw new Win32Exception(MarshalWrapper.GetLastWin32Error());
            }

            var queryServiceConfig = new QUERY_SERVICE_CONFIG();
            MarshalWrapper.PtrToStructure(serviceConfigPtr, queryServiceConfig);
            return queryServiceConfig;
        }

        private void CleanupBufferPtr(IntPtr ptr)
        {
            // Zero marks a buffer that was never allocated, so the call is skipped for it.
            if (ptr != IntPtr.Zero)
            {
                MarshalWrapper.FreeHGlobal(ptr);
            }
        }

        private void CleanupServiceHandlePtr(IntPtr ptr)
        {
            // Zero marks a handle that was never opened, so only real SCM and service handles are
            // closed.
            if (ptr != IntPtr.Zero)
            {
                Win32Wrapper.CloseServiceHandle(ptr);
            }
        }
    }
}
