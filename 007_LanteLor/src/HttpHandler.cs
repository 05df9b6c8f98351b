/*
 * Turns an incoming URI into a command and runs health-report or registration work for it on
 * background tasks through the device health reporter. HandleUri parses the URI, with optional
 * extra parameters, into a command and passes any non-null result to HandleCommand. HandleCommand
 * returns true as soon as work for a supported command type is queued with Task.Run, so its result
 * says nothing about whether the later health check, signing or reporting succeeds. A retry timer
 * built from a report command is switched on only while that command's health check is pending.
 */
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using ObmeLia.Command;
using ObmeLia.Communication;
using ObmeLia.Health;
using ObmeLia.Logging;
using Timer = System.Timers.Timer;

namespace LanteLor;

public class HttpHandler(IDeviceHealthReporter deviceHealthReporter) : IUriHandler
{
    /// <summary>
    /// One static logger is shared by every handler instance.
    /// </summary>
    private static ILog logger = LogManager.GetLogger<HttpHandler>();

    private readonly IDeviceHealthReporter DeviceHealthReporter = deviceHealthReporter;

    /// <summary>
    /// Builds a new list on every access, holding the single action "report", so a caller that
    /// changes its copy affects no other caller.
    /// </summary>
    public static List<string> AllActions => new()
    {
        "report"
    };

    /// <summary>
    /// The returned task is already complete and only tells whether the command was null or of an
    /// unsupported type; the queued background work is not awaited.
    /// </summary>
    [SuppressMessage("SonarLint", "S6966", Justification = "We do not need to await the call to HandleCommand().")]
    public Task<bool> HandleCommand(ICommand? command)
    {
        // A null command is logged and rejected without queuing any work.
        if (command == null)
        {
            logger.Error("HandleCommand received a null command");
            return Task.FromResult(false);
        }

        switch (command)
        {
            case HealthReportCommand healthReportCommand:
                Task.Run(async () =>
                {
                    string txid = healthReportCommand.TransactionID.ToString();
                    string? browserLabel = healthReportCommand.BrowserLabel;
                    string? browserProcessName = healthReportCommand.BrowserProcessName;
                    string browserVersion = healthReportCommand.BrowserVersion;
                    string? browserProcessOwner = healthReportCommand.BrowserProcessOwner;
                    string? browserFilename = healthReportCommand.BrowserFilename;
                    string? httpOrigin = healthReportCommand.HttpOrigin;
                    // The timer is enabled just before the health check and disabled right after
                    // it completes, so it can elapse only while PerformHealthCheck is pending;
                    // what happens on elapse is set by HealthCheckRetry.
                    Timer retryTimer = HealthCheckRetry.CreateHealthCheckRetryTimer(healthReportCommand,
                        DeviceHealthReporter);
                    retryTimer.Enabled = true;
                    // Passes false for the second argument and forwards the command's scheme,
                    // origin, browser file and owner, plus the custom agent URL and SHA-256 value
                    // as named arguments.
                    IHealthCheckData                  unsignedDeviceHealthData = await DeviceHealthReporter.PerformHealthCheck(txid, false, healthReportCommand.CommunicationScheme, httpOrigin, browserFilename, browserProcessOwner, customAgentsUrl: healthReportCommand.CustomAgentsUrl, customAgentsSha256: healthReportCommand.CustomAgentsSha256);
                    // Wraps the device results with the transaction id and the browser label,
                    // version and process name so they are reported together.
                    HealthCheckData           unsignedHealthData       =
                        new HealthCheckData(txid, browserLabel, browserVersion, browserProcessName, unsignedDeviceHealthData);
                    retryTimer.Enabled = false;
                    string?   aKey       = healthReportCommand.AKey;
                    string?   uKey       = healthReportCommand.UKey;
                    Uri       serviceUri = healthReportCommand.ServiceUri;
                    // Signing is tried first with the command's keys; any exception from it falls
                    // back to sending the same unsigned payload to the same service URI.
                    try
                    {
                        await DeviceHealthReporter.SignAndReportHealthData(serviceUri, unsignedHealthData, aKey, uKey);
                    }
                    catch
                    {
                        logger.Debug("sending unsigned health payload");
                        await DeviceHealthReporter.ReportHealthData(serviceUri, unsignedHealthData);
                    }
                });
                return Task.FromResult(true);
            case RegisterCommand registerCommand:
                // Registration always checks over CommunicationScheme.Http and reports with the
                // account, user and computer keys, including the flag for a missing computer
                // public key.
                Task.Run(async () =>
                {
                    try
                    {
                        logger.Debug("performing registration health check");
                        string txid = registerCommand.TransactionId.ToString();
                        IHealthCheckData deviceHealthData = await DeviceHealthReporter.PerformHealthCheck(txid, false,
                            CommunicationScheme.Http, registerCommand.HttpOrigin);
                        HealthCheckData healthData = new(txid, registerCommand.BrowserLabel,
                            registerCommand.BrowserVersion, registerCommand.BrowserProcessName, deviceHealthData);
                        await DeviceHealthReporter.RegisterAndReportHealthData(registerCommand.Url, healthData,
                            registerCommand.AccountKey, registerCommand.UserKey, registerCommand.ComputerKey, registerCommand.IsComputerPublicKeyMissing);
                    }
                    catch (Exception e)
                    {
                        // Any failure in the check or the registration is logged here with both
                        // keys passed through Redact.
                        logger.Error(
                            "An unknown error occurred while registering " + registerCommand.AccountKey.Redact() +
                            ":" + registerCommand.UserKey.Redact(), e);
                    }
                });
                return Task.FromResult(true);
            // Any ICommand type other than the two above is rejected with false.
            default:
                logger.Error($"Unsupported command type");
                return Task.FromResult(false);
        }
 
    }

    public Task<bool> HandleUri(Uri uri, Dictionary<string, string>? additionalParams = null)
    {
        bool handled = true;
        logger.Debug($"processing uri string: {uri}");

        try
        {
            // The parser can return null for an unhandled command type or throw; both cases make
            // the result false.
            ICommand? command = CommandParser.ParseUriString(uri, additionalParams);
            if (command != null)
            {
                // HandleCommand's result is not read, so handled stays true for every parsed
                // command, including a type HandleCommand rejects.
                HandleCommand(command);
            }
            else
            {
                logger.Warn("Command type not handled: " + uri.Host);
                handled = false;
            }
        }
        catch (Exception ex)
        {
            logger.Error("exception encountered while handling uri arguments", ex);
            handled = false;
        }

        return Task.FromResult(handled);
    }
}
