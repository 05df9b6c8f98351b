/*
 * Fetches agent definition bytes from a URI, checks them against an expected SHA-256 and keeps the
 * last verified result in memory. DownloadDefinitions reuses the cached bytes when the expected
 * hash matches the cached one. Otherwise it calls DownloadAndVerify, which sends the GET through
 * the injected retry policy, hashes the body and returns it only if the hashes agree; a mismatch
 * or exception yields null, which never replaces the cache.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using ObmeLia.Web;
using Polly;
using Polly.Retry;
using System.Linq;
using System.Net.Http;

namespace ObmeLia.Health.Agents
{
    public class AgentDefinitionDownloader : IAgentDefinitionDownloader
    {
        private static readonly ILog _logger = LogManager.GetLogger<AgentDefinitionDownloader>();
        private readonly IBaseHTTPClient _httpClient;
        private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
        private readonly IHashingService _hashingService;

        /// <summary>
        /// The semaphore has a single slot, so concurrent callers run the cache check and any
        /// download one after another.
        /// </summary>
        private readonly SemaphoreSlim _cacheGate = new(1, 1);
        private string _cachedSha256;
        private byte[] _cachedBytes;

        public AgentDefinitionDownloader(IBaseHTTPClient httpClient, AsyncRetryPolicy<HttpResponseMessage> retryPolicy,
            IHashingService hashingService)
        {
            _httpClient = httpClient;
            _retryPolicy = retryPolicy;
            _hashingService = hashingService;
        }

        public async Task<byte[]> DownloadDefinitions(Uri customAgentsUri, string customAgentsSha256)
        {
            using var scopeDownload = await _cacheGate.LockAsync().ConfigureAwait(false);
            // The cache key is the expected hash string compared exactly with ==, so the same
            // digest written in different letter case misses the cache and downloads again.
            if (_cachedSha256 == customAgentsSha256 && _cachedBytes != null)
            {
                _logger.Info("Using cached remote agent config");
                return _cachedBytes;
            }
            var bytes = await DownloadAndVerify(customAgentsUri, customAgentsSha256).ConfigureAwait(false);
            // A null result leaves the earlier cache untouched, so a later call with the old hash
            // still hits it.
            if (bytes != null)
            {
                _cachedBytes = bytes;
                _cachedSha256 = customAgentsSha256;
            }
            return bytes;
        }

        private async Task<byte[]> DownloadAndVerify(Uri customAgentsUri, string customAgentsSha256)
        {
            try
            {
                var response = await _retryPolicy.ExecuteAsync(() => _httpClient.Get(customAgentsUri)).ConfigureAwait(false);
                var downloadedBytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                var newConfigCalculatedSha256 = _hashingService.ComputeSha256Hash(downloadedBytes);
                // The expected hash string is converted to bytes and compared element by element
                // with the computed digest.
                var customAgentDefinitionVerified = _hashingService.ConvertShaStringToBytes(customAgentsSha256)
                    .SequenceEqual(newConfigCalculatedSha256);

                if (!customAgentDefinitionVerified)
                {
                    _logger.Error("Remote agent config does not match expected shasum, discarding");
                    return null;
                }
                return downloadedBytes;
            }
            catch (Exception ex)
            {
                // Exceptions from the request, body read or hashing are logged and turned into
                // null rather than thrown to the caller.
                _logger.Error("Error fetching remote agent config", ex);
                return null;
            }
        }
    }
}
