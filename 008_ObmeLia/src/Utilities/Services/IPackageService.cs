/*
 * Looks up an installed package's version by ID, or a user's package by family name.
 */
using ObmeLia.Extensions;

namespace ObmeLia.Utilities.Services
{
    public interface IPackageService
    {
        Windows.ApplicationModel.PackageVersion GetPackageVersionById(string packageId);

        IPackage GetPackageByFamilyNameForUser(string packageFamilyName, string userSid);
    }
}
