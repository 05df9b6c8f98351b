using System;
using NLog;
using NLog.Config;
using NLog.Targets;
using NlogLogLevel = NLog.LogLevel;
using ObmeLia.Logging;

namespace ObmeLia.Logging
{
    public static class  LoggingUtilities
    {
        #region NLog Configuration

        /// <summary>
        /// These values make SetupLogging load the entry-assembly resource whose name ends with
        /// "nlog.config".
        /// </summary>
        private const string ConfigType = "embedded";
        private const string ConfigFile = "nlog.config";

        /// <summary>
        /// Keeps only the last few characters of the given string. This is generally used to redact
        /// Pod Keys and other secrets from logs.
        /// </summary>
        public static string Redact(this string value)
        {
            int len = value.Length;
            if (len > 0)
            {
                // Shows a quarter of the length, capped at six characters. For example, 40
                // characters show 6, 12 show 3, and fewer than 4 show only "...". A null value
                // throws at value.Length.
                int numToShow = Math.Min(6, len / 4);
                // remove first n chars
                return "..." + value.Substring(len - numToShow);
            }
            return value;
        }

/// <summary>
/// Setup use of ILogger for all 
/// unhandled exceptions in the application
/// </summary>
public static void SetupUnhandledExceptionLogging(ILog logger)
{
    // bind ILogger to handle fatal exceptions
    AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
    {
        // ExceptionObject need not be an Exception. In that case the cast yields null and only the
        // message is logged with it.
        logger.Fatal("An uncaught application error occurred", args.ExceptionObject as Exception);
    };
}

/// <summary>
/// Setup logging details for entire process
/// </summary>
/// <param name="logger">The logger used for unhandled exceptions</param>
public static void SetupLogging(ILog logger)
{
    // Configure logging
    LogManager.Configure(new LogConfiguration
    {
        FactoryAdapter = new FactoryAdapter
        {
            Type = string.Empty,
            Arguments = new FactoryAdapterArguments
            {
                    ConfigType = LoggingUtilities.ConfigType,
                    ConfigFile = LoggingUtilities.ConfigFile
                }
            }
        });

    // Set app wide unhandled exception handler
    SetupUnhandledExceptionLogging(logger);
}
    #endregion

}
}
