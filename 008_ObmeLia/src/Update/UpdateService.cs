using System.Runtime.InteropServices;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Update
{
    /// <summary>
    /// Asks Windows Update for pending software updates and whether automatic updates are on.
    /// </summary>
    public class UpdateService : IUpdateService
    {
        /// <summary>
        /// Software updates offered to this machine that are neither installed nor hidden.
        /// </summary>
        private const string PendingUpdatesQuery = "IsInstalled=0 and IsHidden=0 and Type='Software'";

        private readonly IUpdateApi _updateApi;
        private readonly IRegistryService _registryService;

        public UpdateService(IUpdateApi updateApi, IRegistryService registryService)
        {
            _updateApi = updateApi;
            _registryService = registryService;
        }

        /// <summary>
        /// The search goes online only when asked to and when online checking is enabled in the
        /// registry. A search that does not succeed throws.
        /// </summary>
        public Task<SearchResult> CheckForUpdates(bool searchOnline)
        {
            return Task.Run(() =>
            {
                var online = searchOnline && RegistryUtilities.GetOnlineWindowsUpdatesEnabled(_registryService);
                var updates = _updateApi.CheckForUpdates(PendingUpdatesQuery, online)
                              ?? throw new InvalidOperationException("The Windows Update search did not succeed");
                return new SearchResult(updates.Count);
            });
        }

        /// <summary>
        /// Null when the Automatic Updates service cannot be asked.
        /// </summary>
        public bool? IsAutoUpdateEnabled()
        {
            try
            {
                return _updateApi.AutoUpdatesEnabled();
            }
            catch (COMException)
            {
                return null;
            }
        }
    }
}
