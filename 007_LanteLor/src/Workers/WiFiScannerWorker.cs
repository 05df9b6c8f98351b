/*
 * Hosted service that starts the WiFi scanner's background scan at host start without any check
 * and stops it on host shutdown.
 */
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Logging;
using ObmeLia.WiFi;
using Microsoft.Extensions.Hosting;

namespace LanteLor.Workers;

public class WiFiScannerWorker(
    WiFiScanner wiFiScanner) : BackgroundService
{
    private readonly WiFiScanner _wiFiScanner = wiFiScanner;

    private static readonly ILog logger = LogManager.GetLogger<WiFiScannerWorker>();

    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        logger.Info("Starting WiFiScanner");
        // Stop is tied to the stopping token before the scan starts; ExecuteAsync returns at once.
        stoppingToken.Register(Shutdown);
        _wiFiScanner.StartBackgroundScan();

        return Task.CompletedTask;
    }

    private void Shutdown()
    {
        logger.Info("Stopping WiFiScanner");
        _wiFiScanner.Stop();
    }
}
