/*
 * Looks up installed app packages through the Windows package manager. One method returns a
 * package's version by its id, and the other finds a user's packages by family name and wraps one
 * of them in an adapter. Each call creates a new PackageManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace ObmeLia.Utilities.Services
{
    [ExcludeFromCodeCoverage]
    public class PackageService : IPackageService
    {
        private static readonly ILog _logger = LogManager.GetLogger<PackageService>();
        
        /// <inheritdoc/>
        public PackageVersion GetPackageVersionById(string packageId)
        {
            var package = new PackageManager().FindPackageForUser("", packageId);
            // A package that is not found is reported as an ArgumentException rather than as a
            // null version.
            if (package == null)
            {
                throw new ArgumentException("Unable to find package for id " + packageId);
            }

            return package.Id.Version;
        }

        /// <inheritdoc/>
        public IPackage GetPackageByFamilyNameForUser(string packageFamilyName, string userSid)
        {
            List<Windows.ApplicationModel.Package> packages;
            
            if (!string.IsNullOrEmpty(userSid))
            {
                packages = new PackageManager().FindPackagesForUser(userSid, packageFamilyName).ToList();
            }
            else
            {
                // A null or empty SID is rejected before any lookup runs.
                throw new ArgumentException("A non-empty user SID is required", nameof(userSid));
            }

            Windows.ApplicationModel.Package package = null;
            // No matches give a null result. Several matches are logged as a warning, and the
            // first one is used.
            switch (packages.Count)
            {
                case 0:
                    break;
                case 1:
                    package = packages.FirstOrDefault();
                    break;
                default:
                    _logger.Warn($"Found {packages.Count} packages for family name '{packageFamilyName}'; using the first");
                    package = packages.FirstOrDefault();
                    break;
            }

            return package == null ? null : new PackageAdapter(package);
        }
    }
}
