/*
 * Helpers for logging: reducing a string to a short tail, and registering a handler that logs
 * unhandled app-domain exceptions as fatal.
 */
using System;
using System.Linq;
using Common.Logging;

namespace ObmeLia.Logging
{
    public class LoggingUtilities
    {
        private const string ConfigType = "embedded";
        private const string ConfigFile = "nlog.config";

        public static string Redact(string value)
        {
            int len = value.Length;
            if (len > 0)
            {
                // Use len to ensure we don't get a negative value
                int take = Math.Min(6, len / 4);
                return "..." + value.Substring(len - take);
            }

            // An empty string comes back unchanged, without the "..." prefix.
            return value;
        }

        public static void SetupUnhandledExceptionLogging(ILog logger)
        {
            // Each call adds another handler, so one failure is then logged once per call.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                // The "as" cast makes the exception argument null when the thrown object is not an
                // Exception.
                logger.Fatal("An uncaught application error occurred", args.ExceptionObject as Exception);
            };
        }
    }
}
