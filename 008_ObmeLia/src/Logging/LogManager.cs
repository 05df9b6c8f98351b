using NLog.Config;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace ObmeLia.Logging
{
    /// <summary>
    /// Hands out ILog adapters over NLog loggers and replaces NLog's process-wide configuration.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Returns a logger scoped to the type argument.
        /// </summary>
        public static ILog GetLogger<T>()
        {
            // The full type name, such as "ObmeLia.Logging.LoggingUtilities", becomes the NLog
            // logger name.
            return LogManager.GetLogger(typeof(T).FullName);
        }

        /// <summary>
        /// Returns a logger scoped to the string argument
        /// </summary>
        public static ILog GetLogger(string name)
        {
            var nlogger = NLog.LogManager.GetLogger(name);
            return new NLogLoggerAdapter(nlogger);
        }

        /// <summary>
        /// Configures the logging interface based. It is really a disguised wrapper around
        /// NLog. The constant values of configuration options are somewhat arbitrary, so
        /// owners of the library may patch this as necessary. 
        /// </summary> 
        /// <param name="configuration">
        /// If configType="inline", no logging configuration is loaded.
        /// If configType="file", then the ConfigFile path, relative to the executable's base directory when it starts with "~", is loaded as NLog XML configuration.
        /// If configType="embedded", then the embedded resource named by ConfigFile is loaded as NLog XML configuration.
        /// </param>
        public static void Configure(LogConfiguration configuration)
        {
     
            // The null-conditional chain reports a missing configuration, adapter or arguments
            // object as one LogConfigurationException instead of a NullReferenceException.
            FactoryAdapterArguments args = AssertValueNotNull(configuration?.FactoryAdapter?.Arguments,
                    "Unable to load logging configuraton");

            string configType = AssertValueNotNull(args.ConfigType, "logging configuration must specify a ConfigType");

            switch (configType.ToLower())
            {
                case "file":
                    LoadFileConfiguration(args);
                    break;
                case "embedded":
                    LoadEmbeddedConfiguration(args);
                    break;
                // Leaves the current NLog configuration unchanged.
                case "inline":
                    break;
                default:
                    throw new NotSupportedException($"Unsupported logging configuration ConfigType: {configType}");
            }
        }

        /// <summary>
        /// Loads an external NLog XML configuration file from a folder relative to the existing
        /// executable base directory. 
        /// </summary>
        /// <param name="adapterConfigArguments">A <see cref="FactoryAdapterArguments"/> containing
        /// a path to the NLog XML configuration file that should be loaded through;  relative to the 
        /// executable's base directory. </param>
        private static void LoadFileConfiguration(FactoryAdapterArguments adapterConfigArguments)
        {
            string configFile = FormatConfigFile(GetConfigFile(adapterConfigArguments));

            // Assigning Configuration replaces the whole NLog configuration. A path without a
            // leading "~" is passed to NLog unchanged.
            NLog.LogManager.Configuration = new XmlLoggingConfiguration(configFile);
        }

        /// <summary>
        /// Reads absolute metadata from a given configuration file, and searches our
        /// embedded resource catalog for the name.
        /// </summary>
        private static void LoadEmbeddedConfiguration(FactoryAdapterArguments adapterConfigArguments)
        {
            string configFile = GetConfigFile(adapterConfigArguments);
            using (var xmlStream = XmlReader.Create(GetResourceStream(configFile)))
            {
                // The cast selects the overload that takes a file name, and here none is given.
                NLog.LogManager.Configuration = new XmlLoggingConfiguration(xmlStream, (string)null);
            }
        }

        private static string GetConfigFile(FactoryAdapterArguments adapterConfigArguments)
        {
            return AssertValueNotNull(adapterConfigArguments.ConfigFile,
                $"{adapterConfigArguments.ConfigType} logging configuration requires ConfigFile to be set");
        }

        /// <summary>
        /// The class constraint limits this to reference types. The value is returned so the check
        /// can be used inline.
        /// </summary>
        private static TValue AssertValueNotNull<TValue>(TValue config, string errorMessage) where TValue : class
        {
            if (config == null)
            {
                throw new LogConfigurationException(errorMessage);
            }
            return config;
        }

        private static Stream GetResourceStream(string resourceName)
        {
            // The resource is looked up in the starting executable's assembly, not in this
            // library.
            var assembly = Assembly.GetEntryAssembly();
            // Single throws InvalidOperationException when no name matches or several do. For
            // example, "App.nlog.config" and "App.Test.nlog.config" both end with "nlog.config".
            var resource = assembly.GetManifestResourceNames()
                .Single(str => str.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase));

            return assembly.GetManifestResourceStream(resource);
        }

        private static string FormatConfigFile(string configFile)
        {
            // Trimming and then adding "/" leaves exactly one separator. For example, base
            // "/opt/agent/" with "~/nlog.config" gives "/opt/agent/nlog.config".
            if (configFile.StartsWith("~/") || configFile.StartsWith("~\\"))
            {
                string appRoot = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + "/";
                configFile = Path.Combine(appRoot, configFile.Substring(2));
            }

            return configFile;
        }
    }
}
