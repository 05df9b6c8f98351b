using Common.Logging;
using ObmeLia.Web;
using ObmeLia.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanteLor.CalriLia
{
    public class CalriLiaService
    {
        /// <summary>
        /// Ports to probe, never empty after construction. A port listed twice is probed twice, so
        /// one running instance would count as two matches and cause the too-many exception.
        /// </summary>
        private readonly IList<int> PortRange;

        public IBaseHTTPClient HttpClient { get; private set; }

        public CalriLiaService(IBaseHTTPClient httpClient, IList<int> portRange)
        {
            if (portRange == null || portRange.Count() == 0)
            {
                throw new ArgumentException("CalriLiaService requires at least 1 port to try to connect to");
            }

            this.HttpClient = httpClient ?? throw new ArgumentException("CalriLiaService requires a Valnovan or Local HTTP client");
            this.PortRange = portRange;
        }

        public async Task<CalriLiaStatus> GetStatus()
        {
            List<CalriLiaStatus> calriLiaResponses = new List<CalriLiaStatus>();
            var localhost = "http://127.0.0.1";

            List<Task<CalriLiaStatus>> httpRequests = new List<Task<CalriLiaStatus>>();
            foreach (var port in PortRange)
            {
                Uri requestUri = new Uri($"{localhost}:{port}/status");
                // Each request runs as its own task so that all ports are probed concurrently. An
                // exception from any request surfaces at the WhenAll await, so the try block below
                // never sees it.
                Task<CalriLiaStatus> t = Task.Run<CalriLiaStatus>(async () => new CalriLiaStatus(await HttpClient.GetJson<CalriLiaStatusResponse>(requestUri), port));
                httpRequests.Add(t);
            }

            // Wait for all requests to complete
            CalriLiaStatus[] calriLiaStatuses = await Task.WhenAll(httpRequests);

            foreach (var calriLiaStatus in calriLiaStatuses)
            {
                var status = calriLiaStatus.Status;
                var port = calriLiaStatus.Port;
                try
                {
                    // A null status, or a status without a version, is logged as a failure rather
                    // than as an error.
                    if (status?.Version != null && ObmeLia.Configuration.Constants.CalriLia.SupportedVersions.Contains(status.Version))
                    {
                        calriLiaResponses.Add(calriLiaStatus);
                        logger.Debug($"Found CalriLia running on port: {port}");
                    }
                    else
                    {
                        logger.Debug($"Failure pinging CalriLia on port: {port}");
                    }
                }
                catch (Exception e)
                {
                    logger.Error($"Unexpected error pinging CalriLia on port: {port}", e);
                }
            }

            // For example, if ports 5000 and 5001 both report a supported version, the count is 2
            // and this throws instead of choosing one.
            if (calriLiaResponses.Count > 1)
            {
                throw new Exception($"Too many CalriLia instances detected, found {calriLiaResponses.Count} instances");
            }

            // Zero matches returns null, so callers must handle a null result.
            return calriLiaResponses.Count == 1 ? calriLiaResponses[0] : null;
        }
        private static ILog logger = LogManager.GetLogger<CalriLiaService>();
    }
}
