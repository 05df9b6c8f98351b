/*
 * Handles a fatal action by logging an info message and then ending the whole process with exit
 * code 1.
 */
namespace ObmeLia.Monitoring;

using System;
using ObmeLia.Logging;

public class FatalActionExitHandler : IFatalActionHandler
{
    private static readonly ILog _logger = LogManager.GetLogger<FatalActionExitHandler>();

    public void Handle()
    {
        _logger.Info("Fatal action triggered. Service will now terminate");
        Environment.Exit(1);
    }
}
