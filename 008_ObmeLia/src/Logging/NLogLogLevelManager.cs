/*
 * Switches NLog's Debug level on or off at runtime across every rule in the current configuration.
 * SetVerboseLogging records the requested state under a lock and returns early when it matches the
 * last state applied. Otherwise it enables or disables Debug on each rule, has existing loggers
 * reconfigured, and logs the change at Info.
 */
using NLog;
using NLog.Config;

namespace ObmeLia.Logging
{
    public class NLogLogLevelManager : ILogLevelManager
    {
        /// <summary>
        /// This is nullable so the first call always applies, because null never equals true or
        /// false.
        /// </summary>
        private bool? _verboseLoggingEnabled;
        private object _verboseLoggingEnabledLock = new object();
        private static readonly ILog _logger = LogManager.GetLogger<NLogLogLevelManager>();

        static void EnableLoggingLevel(LogLevel logLevel)
        {
            foreach (LoggingRule rule in NLog.LogManager.Configuration.LoggingRules)
            {
                // Rules that already allow the level are skipped, so only rules that need changing
                // are modified.
                if (rule.IsLoggingEnabledForLevel(logLevel))
                {
                    continue;
                }

                rule.EnableLoggingForLevel(logLevel);
            }

            // Loggers that already exist keep their old level settings until this call, so without
            // it the change would only reach loggers created afterwards.
            NLog.LogManager.ReconfigExistingLoggers();
        }

        static void DisableLoggingLevel(LogLevel logLevel)
        {
            foreach (LoggingRule rule in NLog.LogManager.Configuration.LoggingRules)
            {
                if (!rule.IsLoggingEnabledForLevel(logLevel))
                {
                    continue;
                }

                rule.DisableLoggingForLevel(logLevel);
            }

            NLog.LogManager.ReconfigExistingLoggers();
        }

        public void SetVerboseLogging(bool verboseLoggingEnabled)
        {
            // The lock covers only the check and the update of the stored flag, so repeated calls
            // with the same value do nothing.
            lock (_verboseLoggingEnabledLock)
            {
                if (_verboseLoggingEnabled == verboseLoggingEnabled)
                {
                    return;
                }

                _verboseLoggingEnabled = verboseLoggingEnabled;
            }

            if (!verboseLoggingEnabled)
            {
                DisableLoggingLevel(LogLevel.Debug);
                // This message is written at Info, a level this class never changes, so it still
                // appears after Debug is turned off.
                _logger.Info("Debug logging disabled");
                return;
            }

            EnableLoggingLevel(LogLevel.Debug);
            _logger.Info("Debug logging enabled");
        }
    }
}
