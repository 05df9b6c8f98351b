/*
 * Turns a JSON payload into typed agent definitions. The payload can come from an application
 * resource, a string or raw bytes, and all three paths meet in LoadFromBytes. A subclass parses
 * the bytes into configs, and configs unsupported on this platform are dropped before any
 * validation runs. Each remaining config must pass model-attribute checks and then the
 * IsConfigValid hook before it is converted. A single invalid config throws, so the caller gets
 * either every supported definition or none.
 */
using ObmeLia.DataAnnotations;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ObmeLia.Health.Agents
{
    /// <summary>
    /// TAgentConfig is the parsed, validatable shape; TAgentDefinition is what callers receive.
    /// </summary>
    public abstract class AgentConfigService<TAgentConfig, TAgentDefinition> : IAgentConfigService<TAgentDefinition>
        where TAgentDefinition : class
    {
        private readonly IResourcesService _resourcesService;
        private readonly ILog _logger;

        protected abstract bool IsSupportedByPlatform(TAgentConfig config);
        protected abstract TAgentDefinition ConvertToDefinition(TAgentConfig config);
        /// <summary>
        /// The returned list must not be null, because PostProcessInstructions calls Where and
        /// Count on it directly.
        /// </summary>
        protected abstract List<TAgentConfig> ExtractConfigsFromBytes(byte[] jsonBytes);

        public AgentConfigService(IResourcesService resourcesService)
        {
            _resourcesService = resourcesService;
            // The logger is named after the runtime subclass, not this base type, so log lines
            // show which concrete service ran.
            _logger = LogManager.GetLogger(GetType().FullName);
        }

        protected virtual bool IsConfigValid(TAgentConfig config)
        {
            // Base type assumes all model validation fields are all that is needed for validation
            // but subclasses may override to add any additional validation that is needed
            return true;
        }

        public IEnumerable<TAgentDefinition> LoadFromResource(Uri resource, Assembly assembly)
        {
            return LoadFromBytes(_resourcesService.LoadResourceFromApplication(resource, assembly));
        }

        public IEnumerable<TAgentDefinition> LoadAgentDefinitions(string jsonContents)
        {
            // The string is encoded as UTF-8 before parsing, so ExtractConfigsFromBytes always
            // receives UTF-8 bytes on this path.
            return LoadFromBytes(Encoding.UTF8.GetBytes(jsonContents));
        }

        public IEnumerable<TAgentDefinition> LoadAgentDefinitions(Uri resource, Assembly assembly)
        {
            return LoadFromResource(resource, assembly);
        }

        public IEnumerable<TAgentDefinition> LoadFromBytes(byte[] jsonBytes)
        {
            var agentConfigs = ExtractConfigsFromBytes(jsonBytes);

            // process all into output definitions, this is where validation will occur
            return PostProcessInstructions(agentConfigs);
        }

        private IEnumerable<TAgentDefinition> PostProcessInstructions(List<TAgentConfig> agentConfigs)
        {
            // Materialising once lets Count size the output list and feed the dropped-count in the
            // log without re-running the platform filter.
            var supportedByPlatform = agentConfigs.Where(IsSupportedByPlatform).ToList();
            var definitions = new List<TAgentDefinition>(supportedByPlatform.Count);

            foreach (var config in supportedByPlatform)
            {
                ModelValidator.AssertModelValid(config);

                // Throwing here discards every definition already converted, and the log line
                // below is never reached.
                if (!IsConfigValid(config))
                    throw new ArgumentException("At least one property failed validation");

                definitions.Add(ConvertToDefinition(config));
            }

            // Example: 5 configs with 2 unsupported logs "Parsed 3 ... from 5 config(s) (2 dropped
            // as unsupported on this platform)".
            _logger.Info($"Parsed {definitions.Count} agent definition(s) of type {typeof(TAgentDefinition).Name} " +
                $"from {agentConfigs.Count} config(s) ({agentConfigs.Count - supportedByPlatform.Count} dropped as unsupported on this platform)");
            return definitions;
        }
    }
}
