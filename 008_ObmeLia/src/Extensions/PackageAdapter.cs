/*
 * Exposes a Windows app package's version as a System.Version through IPackage.
 */
namespace ObmeLia.Extensions;

public class PackageAdapter : IPackage
{
    private readonly Windows.ApplicationModel.Package _package;

    public PackageAdapter(Windows.ApplicationModel.Package package)
    {
        _package = package;
    }

    public System.Version Version
    {
        get
        {
            var v = _package.Id.Version;
            return new System.Version(v.Major, v.Minor, v.Build, v.Revision);
        }
    }
}
