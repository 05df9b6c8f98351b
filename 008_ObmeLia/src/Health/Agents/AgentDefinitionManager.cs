/*
 * Picks the agent definitions to use: a remote set downloaded from a URI together with a SHA-256
 * string, or an embedded set given at construction. GetRemoteDefinitions falls back to the
 * embedded set when the URI or hash is null, the download or parse fails, or the result is empty.
 * A successful remote set is cached with its hash and returned again for an equal hash without
 * downloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObmeLia.Logging;
using ObmeLia.Utilities;

namespace ObmeLia.Health.Agents
{
    public abstract class AgentDefinitionManager<TAgentDefinition> : IAgentDefinitionManager<TAgentDefinition>
        where TAgentDefinition : class
    {
        private static readonly ILog _logger = LogManager.GetLogger<AgentDefinitionManager<TAgentDefinition>>();
        /// <summary>
        /// Type name of the definition class, used in every log message so the output shows which
        /// kind of agent it is about.
        /// </summary>
        private static readonly string _agentTypeLabel = typeof(TAgentDefinition).Name;

        private readonly IAgentDefinitionDownloader _definitionDownloader;
        private readonly IAgentConfigService<TAgentDefinition> _agentConfigService;
        private readonly IEnumerable<TAgentDefinition> _embeddedAgentDefinitions;

        /// <summary>
        /// Hash and definitions of the last successful remote load; both start null and are only
        /// written together under _cachedDefinitionsLock, so a reader never sees one hash paired
        /// with another hash's definitions.
        /// </summary>
        private string _cachedDefinitionsSha256;
        private IEnumerable<TAgentDefinition> _cachedDefinitions;
        private readonly object _cachedDefinitionsLock = new object();

        public AgentDefinitionManager(
            IAgentDefinitionDownloader definitionDownloader,
            IAgentConfigService<TAgentDefinition> agentConfigService,
            IEnumerable<TAgentDefinition> embeddedAgentDefinitions)
        {
            _definitionDownloader = definitionDownloader;
            _agentConfigService = agentConfigService;
            _embeddedAgentDefinitions = embeddedAgentDefinitions;
        }

        /// <summary>
        /// Retrieve remote agent definitions. Attempts to fetch custom definitions from the Uri provided, verified
        /// against the supplied sha256. If either value is missing, or the specified config can't be retrieved from
        /// remote or holds no definitions, supplied embedded definitions are used.
        ///
        /// Definitions previously retrieved for the same sha256 are reused without downloading again.
        /// </summary>
        public async Task<IEnumerable<TAgentDefinition>> GetRemoteDefinitions(Uri customAgentsUri,
            string customAgentsSha256)
        {
            IEnumerable<TAgentDefinition> agentDefinitions;

            if (customAgentsUri == null || customAgentsSha256 == null)
            {
                _logger.Info($"Custom {_agentTypeLabel} URI and shasum not specified. Using embedded {_agentTypeLabel} definitions");
                return GetEmbeddedDefinitions();
            }

            // The cached hash starts null, and customAgentsSha256 is non-null here, so the first
            // call always misses. The lock covers only this read; the download below runs outside
            // it.
            lock (_cachedDefinitionsLock)
            {
                if (_cachedDefinitionsSha256 == customAgentsSha256)
                {
                    _logger.Info($"Using cached remote {_agentTypeLabel} definitions");
                    return _cachedDefinitions;
                }
            }

            using (new CodeTimer(_logger, $"Downloading {_agentTypeLabel} config"))
            {
                agentDefinitions = await DownloadRemoteAgentConfigs(customAgentsUri, customAgentsSha256);
            }

            if (agentDefinitions == null)
            {
                _logger.Info($"Unable to retrieve remote custom {_agentTypeLabel} configs. Using embedded {_agentTypeLabel} configs");
                return GetEmbeddedDefinitions();
            }

            // Failed and empty results are not cached, so the next call with the same hash tries
            // the download again.
            if (!agentDefinitions.Any())
            {
                _logger.Info($"Remote {_agentTypeLabel} config contained no definitions. Using embedded {_agentTypeLabel} definitions");
                return GetEmbeddedDefinitions();
            }

            lock (_cachedDefinitionsLock)
            {
                _cachedDefinitions = agentDefinitions;
                _cachedDefinitionsSha256 = customAgentsSha256;
            }

            _logger.Info($"Using remote {_agentTypeLabel} definitions");

            return agentDefinitions;
        }

        public IEnumerable<TAgentDefinition> GetEmbeddedDefinitions()
        {
            return _embeddedAgentDefinitions;
        }

        /// <summary>
        /// Returns null when the downloader yields no bytes or when downloading or parsing throws;
        /// the exception is logged and not rethrown, which lets the caller fall back to embedded
        /// definitions.
        /// </summary>
        private async Task<IEnumerable<TAgentDefinition>> DownloadRemoteAgentConfigs(Uri customAgentsUri, string customAgentsSha256)
        {
            try
            {
                var bytes = await _definitionDownloader.DownloadDefinitions(customAgentsUri, customAgentsSha256);

                if (bytes != null)
                {
                    return _agentConfigService.LoadFromBytes(bytes);
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Error loading remote {_agentTypeLabel} definitions", e);
            }

            return null;
        }
    }
}
