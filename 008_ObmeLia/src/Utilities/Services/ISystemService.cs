/*
 * Gathers system facts: OS version, caption and bitness, virtual machine and server checks,
 * machine, processor, publisher and product identifiers, the Windows directory, service state,
 * installed .NET runtimes, Entra join status and Windows Hello enrollment.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObmeLia.Enums;
using ObmeLia.Health.Identifiers;
using ObmeLia.Utilities.Models;

namespace ObmeLia.Utilities.Services
{
    public interface ISystemService
    {
        string GetDeviceFamilyVersion();

        bool IsVirtualMachine();

        /// <summary>
        /// Takes its registry access as an argument, so each caller supplies the IRegistryService
        /// used.
        /// </summary>
        string GetMachineGuid(IRegistryService registryService);

        string GetProcessorId(string processorId);

        string GetSystemPublisherId();

        bool IsServiceRunning(string serviceName);

        bool DoesServiceExist(string serviceName);

        /// <summary>
        /// Returns the command text only; running it is left to the caller.
        /// </summary>
        string GetDisableServiceCommand(string serviceName);

        string GetEnableServiceCommand(string serviceName);

        string RetrieveOperatingSystemCaption();

        bool IsWindowsServer();

        bool Is64BitOperatingSystem();

        string GetWindowsDirectory();

        /// <summary>
        /// The result is nullable; callers must check for null before using the Guid.
        /// </summary>
        System.Guid? GetComputerSystemProductId();

        ServiceProcessInfo GetServiceProcessInfo(string serviceName);

        IEnumerable<string> GetInstalledNetRuntimes();
        EntraIdentifiers GetEntraJoinStatus();

        /// <summary>
        /// Queries Windows Hello availability on Windows devices via Windows.Security.Credentials.KeyCredentialManager.IsSupportedAsync
        /// </summary>
        /// <returns>BiometricsEnrollmentStatus enum value</returns>
        Task<BiometricsEnrollmentStatus> GetBiometricsEnrollmentStatus();
    }
}
