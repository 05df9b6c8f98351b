/*
 * Picks a package manager service by exact, case-sensitive distro name: apt-based for ubuntu,
 * debian and linuxmint, rpm-based for centos, fedora and rhel. Any other name gives null, which
 * callers must handle.
 */
namespace ObmeLia.Utilities.Services.Package
{
    public static class PackageManagerServiceFactory
    {
        public static IPackageManagerService Create(IPlatformService platformService = null)
        {
            if (platformService == null)
            {
                platformService = new PlatformService();
            }
            switch(platformService.DistroName)
            {
                case "ubuntu":
                case "debian":
                case "linuxmint":
                    return new AptPackageManagerService();
                case "centos":
                case "fedora":
                case "rhel":
                    return new RpmPackageManagerService();
                default:
                    break;
            }
            return null;
        }
    }
}
