/*
 * Hosted service that starts the removal scanner's background scan only when the scanner reports
 * the package present, and stops the scanner on host shutdown.
 */
using ObmeLia.Logging;
using ObmeLia.Package;
using Microsoft.Extensions.Hosting;

namespace LanteLor.Workers;


public class DhaPackageRemovalWorker(
    DhaPackageRemovalScanner dhaPackageRemovalScanner) : BackgroundService
{
    private readonly DhaPackageRemovalScanner _dhaPackageRemovalScanner = dhaPackageRemovalScanner;

    private static readonly ILog logger = LogManager.GetLogger<DhaPackageRemovalWorker>();

    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (_dhaPackageRemovalScanner.IsDhaPresent())
        {
            // Stop is tied to the stopping token before the scan starts; ExecuteAsync returns at
            // once while the scanner runs on its own.
            stoppingToken.Register(Shutdown);
            _dhaPackageRemovalScanner.StartBackgroundScan();
        }
        else
        {
            logger.Info("Package not present; skipping scanner");
        }

        return Task.CompletedTask;
    }

    private void Shutdown()
    {
        _dhaPackageRemovalScanner.Stop();
    }
}
