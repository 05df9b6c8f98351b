/*
 * Holds a Windows Update install run's outcome: per-update results, overall reboot flag and
 * HRESULT, plus counts derived from the per-update result codes.
 */
using System.Collections.Generic;
using System.Linq;
using WUApiLib;

namespace ObmeLia.Update
{
    public class InstallResult
    {
        public InstallResult()
        {
            Updates = new List<IUpdateInstallationResult>();
        }

        public IList<IUpdateInstallationResult> Updates { get; internal set; }
        public bool RebootRequired { get; internal set; }
        public int HResultCode { get; internal set; }

        public int InstalledUpdatesCount => Updates.Where(up => up.ResultCode == OperationResultCode.orcSucceeded).Count();
        public int RebootRequiredUpdatesCount => Updates.Where(up => up.RebootRequired).Count();

        /// <summary>
        /// Succeeded-with-errors counts as failed here, never as installed; each count rescans
        /// Updates on every read.
        /// </summary>
        public int FailedUpdatesCount => Updates.Where(up => up.ResultCode == OperationResultCode.orcFailed || up.ResultCode == OperationResultCode.orcSucceededWithErrors).Count();
    }
}
