/*
 * Windows Update wrapper: a search yields an UpdateCollection, which download and install then
 * take in turn.
 */
using WUApiLib;

namespace ObmeLia.Update
{
    public interface IUpdateApi
    {
        UpdateCollection CheckForUpdates(string query, bool searchOnline);

        UpdateCollection DownloadUpdates(UpdateCollection updates);

        IInstallationResult InstallUpdates(UpdateCollection updates);

        bool AutoUpdatesEnabled();
    }
}
