using System.Threading;
using System.Threading.Tasks;

namespace ObmeLia.Utilities.Services;

/// <summary>
/// Wrapper around the Microsoft Store API
/// </summary>
public interface IAppIsLatestVersionService
{
    /// <summary>
    /// Three outcomes, so handle null as well as true and false.
    /// </summary>
    Task<bool?> AppIsLatestVersion(string appVersion, CancellationToken cancellationToken);
}
