/*
 * Reads a package and its version from package files, checks whether a package is installed, and
 * removes the Dha package.
 */
namespace ObmeLia.Utilities.Services.Package
{
    public interface IPackageManagerService
    {
        string GetPackageFromPackageFile(string packageFilePath);
        string GetVersionFromPackage(string package);
        bool IsPackageInstalled(string package);
        void RemoveDhaPackage();
    }
}
