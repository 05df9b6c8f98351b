/*
 * Determines drive encryption status by starting two independent checks at once, a property-based
 * detection on a background task and an RPC query, each with its own timeout, and then reconciling
 * them. A null result is treated as a timeout. Timeouts, a failed RPC call and a property-enabled
 * but RPC-disabled mismatch are joined into one reported warning before one status is picked by
 * priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using ObmeLia.Health;
using ObmeLia.Extensions;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services
{
    public class EncryptionStateService : IEncryptionStateService
    {
        private static readonly ILog _logger = LogManager.GetLogger<EncryptionStateService>();
        
        private readonly IRpcClientService _rpcClientService;
        private readonly IWindowsPropertyEncryptionDetectionService _driveEncryptionService;

        public EncryptionStateService(
            IRpcClientService rpcClientService, 
            IWindowsPropertyEncryptionDetectionService driveEncryptionService)
        {
            _rpcClientService = rpcClientService;
            _driveEncryptionService = driveEncryptionService;
        }

        public async Task<EncryptionStatus> GetEncryptionStatus()
        {
            // Problems are collected here so they can be reported together in a single warning.
            var errors = new List<string>();

            //Initiate WindowsPropertyEncryptionStatus -- done with Task.Run and 2 second time out because it's only synchronous version of the process. If it fails then RPC is only one to use.
            var propertyEncryptionStatusFromApp = Task.Run(() => _driveEncryptionService.GetEncryptionStatusFromProperty()).WaitWithTimeout(2000);

            //Initiate RPC EncryptionStatus -- AsyncRpcManager automatically does I/O work on separate thread, so there is not need to use Task.Run 
            var rpcEncryptionStatus = _rpcClientService.GetEncryptionStatus().WaitWithTimeout(4000);
           

            // Both tasks were started before this point, so they run concurrently and the wait
            // lasts about as long as the slower check, not the sum of both.
            await Task.WhenAll(new Task[] {propertyEncryptionStatusFromApp, rpcEncryptionStatus});

            var propertyResult = await propertyEncryptionStatusFromApp;
            var rpcResult = await rpcEncryptionStatus;


            EncryptionStatus encryptionStatus;

            if (propertyResult == null)
            {
                errors.Add("App executed encryption check timed out");
            }

            if (rpcResult == null)
            {
                errors.Add("RPC encryption check timed out");
            }

            if (rpcResult != null && !rpcResult.IsSuccessful)
            {
                errors.Add($"RPC encryption check failed: {rpcResult.Exception}");
            }

            // The error list can only be empty here if both results are non-null and the RPC call
            // succeeded, so these dereferences cannot hit null.
            if (!errors.Any() && !rpcResult.IsEnabled && propertyResult.IsEnabled)
            {
                var mismatchMessage = "Property encryption result was enabled, but RPC encryption result was disabled"
                    + $"\n\tPropertyEncryptionStatus -> {propertyResult}"
                    + $"\n\tRpcEncryptionStatus -> {rpcResult}";
                errors.Add(mismatchMessage);
            }


            if (errors.Any())
            {
                var errorMessage = "Issues were encountered when retrieving Encryption status.\n";
                errorMessage += String.Join("\n", errors);
                _logger.WarnAndReport(errorMessage);
            }

            // An enabled property result outranks an RPC result that says disabled, even if that
            // RPC call failed. Otherwise a successful RPC result is preferred.
            if (propertyResult != null && propertyResult.IsEnabled && rpcResult != null && !rpcResult.IsEnabled)
            {
                encryptionStatus = propertyResult;
            }
            else if (rpcResult != null && rpcResult.IsSuccessful)
            {
                encryptionStatus = rpcResult;
            }
            else if (propertyResult != null && propertyResult.EncryptionState >= 0)
            {
                encryptionStatus = propertyResult;
            }
            else
            {
                // This is reached when neither check gave a usable result. It logs an error and
                // returns a fallback status instead of throwing.
                _logger.Error("Failed to retrieve encryption status");
                encryptionStatus = new EncryptionStatus(false, false);
            }

            return encryptionStatus;
        }
    }
}
