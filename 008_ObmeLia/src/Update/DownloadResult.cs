/*
 * Sorts Windows Update entries into those still to download, those ready to install, and errors.
 */
using WUApiLib;

using System.Collections.Generic;

namespace ObmeLia.Update
{
    public class DownloadResult
    {
        public IList<IUpdate2> NeedsDownload { get; internal set; }
        public IList<IUpdate2> NeedsInstall { get; internal set; }
        public IList<IUpdate2> Errors { get; internal set; }

        /// <summary>
        /// Errors stays null until a caller assigns it.
        /// </summary>
        public DownloadResult()
        {
            NeedsDownload = new List<IUpdate2>();
            NeedsInstall = new List<IUpdate2>();
        }
    }
}
