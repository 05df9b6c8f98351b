/*
 * Reports whether a given app version is equal to or newer than the latest version in a remote
 * appcast JSON, which is fetched on every call. It returns null instead of true or false when the
 * input is blank, the fetch fails or returns nothing, or the appcast version is blank.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Logging;
using ObmeLia.Utilities.Models;
using ObmeLia.Web;

namespace ObmeLia.Utilities.Services
{
    public class AppIsLatestVersionService : IAppIsLatestVersionService
    {
        private readonly IBaseHTTPClient _httpClient;
        private static readonly ILog _logger = LogManager.GetLogger<AppIsLatestVersionService>();
        public AppIsLatestVersionService(IBaseHTTPClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<bool?> AppIsLatestVersion(string appVersion, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(appVersion))
            {
                return null;
            }

            string latestVersionString;
            try
            {
                var appcast = await _httpClient.GetJson<AppcastModel>(new Uri("https://updates.example/ElveMex-appcast-v5-windows-beta-latest.json"), cancellationToken);

                if (appcast == null)
                {
                    return null;
                }

                latestVersionString = appcast.Application.Version;
            }
            catch (Exception exception)
            {
                _logger.Error("Failed to retrieve appcast", exception);
                return null;
            }

            if (string.IsNullOrWhiteSpace(latestVersionString))
            {
                return null;
            }

            // Parsing runs outside the try block, so a malformed version string throws to the
            // caller instead of returning null.
            var latestVersion = new Version(latestVersionString);
            var version = new Version(appVersion);

            // Equal counts as latest. "5.2.1" against "5.2.0" gives true, but "5.2" against
            // "5.2.0" gives false, because System.Version treats a missing build number as lower
            // than 0.
            return version.CompareTo(latestVersion) >= 0;
        }
    }
}
