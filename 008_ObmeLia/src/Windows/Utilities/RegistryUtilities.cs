using ObmeLia.Utilities.Services;
using Microsoft.Win32;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// The part of RegistryUtilities that reads WinRT package versions.
    /// </summary>
    public static partial class RegistryUtilities
    {
        /// <summary>
        /// Retrieves the version of the program identified by the given program id
        /// </summary>
        /// <param name="programId">the program ID to determine the version for</param>
        /// <param name="registryService">the registry service instance to use to retrieve the value if not an app</param>
        /// <param name="packageService">the package service instance to use to retrieve the value if an app</param>
        /// <param name="fileService">the file service instance to use to retrieve the version</param>
        /// <returns>program version</returns>
        public static string GetVersionFromProgramId(string programId, IRegistryService registryService,
            IPackageService packageService, IFileService fileService)
        {
            // Program IDs starting with "App" are resolved through their package ID. Everything
            // else goes through the executable's file version, which gives an empty path when the
            // command cannot be read.
            if (programId.StartsWith("App"))
            {
                var packageId = registryService.RetrieveSubKeyRegistryValue(
                    Registry.ClassesRoot, $@"{programId}\shell\open", "PackageId");
                var version = packageService.GetPackageVersionById(packageId);
                // All four parts are always printed. Example: 1.2.3.0.
                return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
            }

            return fileService.GetProductVersionFromPath(GetExecutablePathFromProgramId(programId, registryService));
        }
    }
}
