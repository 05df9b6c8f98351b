using System;

namespace ObmeLia.Logging
{
    /// <summary>
    /// **Grouping Class: Do Not Instantiate** 
    /// 
    /// Represents the full configuration metadata of our logging 
    /// mechanism. When serialized to JSON, the configuration will have
    /// the structure:
    ///    {
    ///         factoryAdapter: {
    ///             type : "",
    ///             arguments: {
    ///                 configType: "file",
    ///                 configFile: "~/nlog.config"
    ///             }
    ///         } 
    ///   }
    /// </summary>
    public class LogConfiguration 
    {
        /// <summary>
        /// If this is null, LogManager.Configure throws LogConfigurationException.
        /// </summary>
        public FactoryAdapter FactoryAdapter { get; set; }
    }

    /// <summary>
    /// **Grouping Class: Do Not Instantiate** 
    /// 
    /// Represents the factoryAdapter component of the logging configuration.
    /// See <see cref="LogConfiguration"/> for the a top-level JSON structure. 
    /// </summary>
    public class FactoryAdapter 
    {
        /// <summary>
        /// **Never serialized; Place-holder only**
        /// 
        /// This is a hold-over from an earlier implementation and no longer used.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// This is the only part of FactoryAdapter that LogManager.Configure reads. If it is null,
        /// Configure throws LogConfigurationException.
        /// </summary>
        public FactoryAdapterArguments Arguments { get; set; }
    }

    /// <summary>
    /// **Grouping Class: Do Not Instantiate** 
    /// 
    /// Represents the arguments component of the factoryAdapter component 
    /// of the logging configuration. These fields specify both the source
    /// of the logging configuration metadata and the location or content
    /// of the configuration itself. For configType of "file" or "embedded",
    /// the configFile argument will indicated where NLog can find the
    /// actual configuration file to load. It does not support "inline" configType
    /// as the class structure of the underlying logging configuration is
    /// just too complex to metadata model here. Use an "embedded" logging configuration
    /// instead.  See <see cref="FactoryAdapter"/>.
    /// </summary>
    public class FactoryAdapterArguments
    {
        /// <summary>
        /// Compared case-insensitively with "file", "embedded" and "inline". Null throws
        /// LogConfigurationException and any other value throws NotSupportedException.
        /// </summary>
        public string ConfigType { get; set; }
        /// <summary>
        /// Required for "file" and "embedded". For "file", a leading "~/" or "~\" is resolved
        /// against the application base directory. For "embedded", exactly one entry-assembly
        /// resource name must end with this value.
        /// </summary>
        public string ConfigFile { get; set; }
    }

    /// <summary>
    /// Custom exception class for reporting issues with the logging configuration.
    /// </summary>
    public class LogConfigurationException: Exception
    {
        /// <summary>
        /// Thrown by LogManager when a required configuration value is null.
        /// </summary>
        public LogConfigurationException(string message): base(message)
        {

        }
    }
}
