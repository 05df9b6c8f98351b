/*
 * Static facade that gets loggers from Common.Logging and wraps each one in
 * CommonLoggingLoggerAdapter before returning it, while configuration passes straight through.
 */
using Common.Logging;

namespace ObmeLia.Logging
{
    public static class LogManager
    {
        public static ILog GetLogger<T>()
        {
            return new CommonLoggingLoggerAdapter(Common.Logging.LogManager.GetLogger<T>());
        }
        
        public static ILog GetLogger(string name)
        {
            return new CommonLoggingLoggerAdapter(Common.Logging.LogManager.GetLogger(name));
        }
        
        /// <summary>
        /// Takes the Common.Logging configuration type, not this namespace's LogConfiguration
        /// class.
        /// </summary>
        public static void Configure(Common.Logging.Configuration.LogConfiguration configuration)
        {
            Common.Logging.LogManager.Configure(configuration);
        }
    }
}
