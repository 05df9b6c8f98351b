/*
 * Wraps the Windows Update Agent COM API for searching, downloading and installing updates and
 * reading the automatic-update setting. Each method opens its own UpdateSession, so no state is
 * kept between calls; a search result can be passed to download, whose return value can then be
 * passed to install.
 */
using System.Diagnostics.CodeAnalysis;
using WUApiLib;

namespace ObmeLia.Update
{
    [ExcludeFromCodeCoverage]
    public class UpdateApi : IUpdateApi
    {
        public UpdateCollection CheckForUpdates(string query, bool searchOnline)
        {
            var updateSession = new UpdateSession();
            var updateSearcher = updateSession.CreateUpdateSearcher();
            updateSearcher.Online = searchOnline;
            var result = updateSearcher.Search(query);
            if (result.ResultCode == OperationResultCode.orcSucceeded)
            {
                return result.Updates;
            }

            // Any other result code, including succeeded-with-errors, yields null, so callers must
            // check before use.
            return null;
        }

        public UpdateCollection DownloadUpdates(UpdateCollection updates)
        {
            var updateSession = new UpdateSession();
            var updateDownloader = updateSession.CreateUpdateDownloader();
            updateDownloader.Updates = updates;
            updateDownloader.Download();
            // Returns the input collection itself; the download result is not inspected.
            return updates;
        }

        public IInstallationResult InstallUpdates(UpdateCollection updates)
        {
            var updateSession = new UpdateSession();
            var installer = updateSession.CreateUpdateInstaller();
            installer.Updates = updates;
            return installer.Install();
        }

        public bool AutoUpdatesEnabled()
        {
            var updates = new AutomaticUpdates();
            if (!updates.ServiceEnabled)
            {
                return false;
            }
            else
            {
                return updates.Settings.NotificationLevel != AutomaticUpdatesNotificationLevel.aunlDisabled;
            }
        }
    }
}
