using System;

namespace ObmeLia.Utilities.Services;

/// <summary>
/// Wrapper around the registry key for the latest version of the app
/// </summary>
public interface IAvailableAppUpdateService
{
    /// <summary>
    /// Returns System.Version, so it compares directly with IPackage.Version.
    /// </summary>
    Version GetUpdateVersion();
}
