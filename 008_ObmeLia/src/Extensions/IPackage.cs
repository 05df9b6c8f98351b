using System;

namespace ObmeLia.Extensions;

/// <summary>
/// Wrapper around <see cref="Windows.ApplicationModel.Package"/>
/// </summary>
public interface IPackage
{
    /// <summary>
    /// Uses System.Version rather than the Windows PackageVersion struct returned by
    /// IPackageService.
    /// </summary>
    Version Version { get; }
}
