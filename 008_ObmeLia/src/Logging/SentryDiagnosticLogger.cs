/*
 * Sends the Sentry SDK's own diagnostic messages to NLog. Log fills in the message arguments, adds
 * a level prefix and any exception, then calls the NLog method that matches the Sentry level.
 * Levels not listed are logged as errors. IsEnabled reports true for every level, so any filtering
 * is left to the NLog configuration.
 */
using System;
using NLog;
using Sentry.Extensibility;

namespace ObmeLia.Logging
{
    public class SentryDiagnosticLogger : IDiagnosticLogger
    {
        private static readonly ILog _logger = LogManager.GetLogger<SentryDiagnosticLogger>();

        public void Log(Sentry.SentryLevel level, string message, Exception? exception = null, params object?[] args)
        {
            string log;
            string msg;

            // The message is only formatted when arguments exist, so a message with literal braces
            // and no arguments is passed through unchanged. For example, "Sent {0}" with [3]
            // becomes "Sent 3".
            if (args.Length == 0)
            {
                msg = message;
            }
            else
            {
                msg = string.Format(message, args);
            }

            // For example, level Warning and message "x" give "[Warning]: x".
            log = string.Format("[{0}]: {1}", level, msg);

            if (exception != null)
            {
                // The {0} placeholder uses the exception's ToString, so the type, message and
                // stack trace are all included.
                log += string.Format(" Exception: {0}", exception);
            }

            switch (level)
            {
                case Sentry.SentryLevel.Debug:
                    _logger.Debug(log);
                    break;
                case Sentry.SentryLevel.Info:
                    _logger.Info(log);
                    break;
                case Sentry.SentryLevel.Warning:
                    _logger.Warn(log);
                    break;
                case Sentry.SentryLevel.Error:
                    _logger.Error(log);
                    break;
                case Sentry.SentryLevel.Fatal:
                    _logger.Fatal(log);
                    break;
                // Any level not matched above is logged as an error, so it is never dropped.
                default:
                    _logger.Error(log);
                    break;
            }
        }

        public bool IsEnabled(Sentry.SentryLevel level)
        {
            return true;
        }
    }
}
