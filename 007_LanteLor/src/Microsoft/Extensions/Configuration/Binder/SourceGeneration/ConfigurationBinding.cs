/*
 * Copies the "LogConfiguration" configuration section onto a LogConfiguration object, its
 * FactoryAdapter (Type and Arguments) and the adapter's arguments (ConfigType and ConfigFile).
 * Bind_LogConfiguration casts the target and starts a chain of BindCore overloads, one per type.
 * Each overload first checks the section's keys, then copies the string values that are present
 * and descends into a child section only when that section has children. A nested object that
 * already exists is updated, and a new one is created only when it is null. Keys that are missing
 * leave the current values untouched.
 */
namespace Microsoft.Extensions.Configuration.Binder.SourceGeneration
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Extensions.Configuration.Binder.SourceGeneration", "8.0.12.21506")]
    internal static class ConfigurationBinding
    {
        /// <summary>
        /// Throws on a null configuration and returns on a null instance without binding. An
        /// instance that is not a LogConfiguration fails the cast. Passing null binder options
        /// means the unknown-key check never throws on this path.
        /// </summary>
        [global::System.Runtime.CompilerServices.SourceLocationAttribute("/Users/worker/.gitlab-runner/builds/vU8xcqQs/0/mirrors/endpoint-health/source/linux/LanteLor/Program.cs", 67, 66)]
        public static void Bind_LogConfiguration(
            this IConfiguration configuration,
            object? instance)
        {
            if (configuration is null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (instance is null)
            {
                return;
            }

            var typedInstance = (global::ObmeLia.Logging.LogConfiguration)instance;
            BindCore(configuration, ref typedInstance, defaultValueIfNotFound: false, binderOptions: null);
        }
        
        
        
        /// <summary>
        /// A value is copied only when its key exists; for example, a section with ConfigType "x"
        /// and no ConfigFile sets ConfigType and keeps the current ConfigFile.
        /// </summary>
        public static void BindCore(IConfiguration configuration, ref global::ObmeLia.Logging.FactoryAdapterArguments instance, bool defaultValueIfNotFound, BinderOptions? binderOptions)
        {
            ValidateConfigurationKeys(typeof(global::ObmeLia.Logging.FactoryAdapterArguments), s_configKeys_FactoryAdapterArguments, configuration, binderOptions);
            
            if (configuration["ConfigType"] is string value276)
            {
                instance.ConfigType = value276;
            }
            
            if (configuration["ConfigFile"] is string value277)
            {
                instance.ConfigFile = value277;
            }
        }
        
        
        
        public static void BindCore(IConfiguration configuration, ref global::ObmeLia.Logging.FactoryAdapter instance, bool defaultValueIfNotFound, BinderOptions? binderOptions)
        {
            ValidateConfigurationKeys(typeof(global::ObmeLia.Logging.FactoryAdapter), s_configKeys_FactoryAdapter, configuration, binderOptions);
            
            if (configuration["Type"] is string value278)
            {
                instance.Type = value278;
            }
            
            // AsConfigWithChildren yields null for an absent or childless Arguments section, so in
            // that case instance.Arguments keeps its current value, even if that value is null.
            if (AsConfigWithChildren(configuration.GetSection("Arguments")) is IConfigurationSection section279)
            {
                // An existing Arguments object is updated in place; the null-coalescing operator
                // creates one only when none is set.
                global::ObmeLia.Logging.FactoryAdapterArguments newValue280 = instance.Arguments ?? new global::ObmeLia.Logging.FactoryAdapterArguments();
                BindCore(
                    section279,
                    ref newValue280,
                    defaultValueIfNotFound: false,
                    binderOptions);
                // Assigned back because newValue280 may be the newly created object.
                instance.Arguments = newValue280;
            }
        }
        
        
        
        public static void BindCore(IConfiguration configuration, ref global::ObmeLia.Logging.LogConfiguration instance, bool defaultValueIfNotFound, BinderOptions? binderOptions)
        {
            ValidateConfigurationKeys(typeof(global::ObmeLia.Logging.LogConfiguration), s_configKeys_LogConfiguration, configuration, binderOptions);
            
            if (AsConfigWithChildren(configuration.GetSection("FactoryAdapter")) is IConfigurationSection section281)
            {
                global::ObmeLia.Logging.FactoryAdapter newValue282 = instance.FactoryAdapter ?? new global::ObmeLia.Logging.FactoryAdapter();
                BindCore(
                    section281,
                    ref newValue282,
                    defaultValueIfNotFound: false,
                    binderOptions);
                instance.FactoryAdapter = newValue282;
            }
        }
        /// <summary>
        /// The key sets compare case-insensitively and are built only on first use through Lazy.
        /// </summary>
        private static readonly Lazy<HashSet<string>> s_configKeys_FactoryAdapterArguments = new Lazy<HashSet<string>>(() =>
        {
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "ConfigType", "ConfigFile" };
        });
        
        private static readonly Lazy<HashSet<string>> s_configKeys_FactoryAdapter = new Lazy<HashSet<string>>(() =>
        {
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Type", "Arguments" };
        });
        
        private static readonly Lazy<HashSet<string>> s_configKeys_LogConfiguration = new Lazy<HashSet<string>>(() =>
        {
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "FactoryAdapter" };
        });

        /// <summary>
        /// When ErrorOnUnknownConfiguration is true, every child key missing from the set is
        /// gathered in quotes; for a FactoryAdapter section with keys Type and Foo, the exception
        /// lists 'Foo'.
        /// </summary>
        public static void ValidateConfigurationKeys(global::System.Type type, Lazy<HashSet<string>> keys, IConfiguration configuration, BinderOptions? binderOptions)
        {
            if (binderOptions?.ErrorOnUnknownConfiguration is true)
            {
                List<string>? temp = null;
                foreach (IConfigurationSection section in configuration.GetChildren())
                {
                    if (!keys.Value.Contains(section.Key))
                    {
                        (temp ??= new List<string>()).Add($"'{section.Key}'");
                    }
                }
                if (temp is not null)
                {
                    throw new InvalidOperationException($"'{nameof(BinderOptions.ErrorOnUnknownConfiguration)}' was set on the provided BinderOptions, but the following properties were not found on the instance of {type}: {string.Join(", ", temp)}");
                }
            }            
        }

        /// <summary>
        /// Returns the same configuration as soon as one child is found, without walking the rest,
        /// and returns null when there are none.
        /// </summary>
        public static IConfiguration? AsConfigWithChildren(IConfiguration configuration)
        {
            foreach (IConfigurationSection _ in configuration.GetChildren())
            {
                return configuration;
            }

            return null;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The constructor keeps none of its arguments, so the attribute only marks a method;
    /// AllowMultiple lets a method carry several.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Extensions.Configuration.Binder.SourceGeneration", "8.0.12.21506")]
    [global::System.AttributeUsageAttribute(global::System.AttributeTargets.Method, AllowMultiple = true)]
    internal sealed class SourceLocationAttribute : global::System.Attribute
    {
        public SourceLocationAttribute(string filePath, int line, int column)
        {
        }
    }
}
