using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.Web;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace ObmeLia.Utilities.Services
{
    /** Service for communicating with CalriLia */
    public class CalriLiaService: ICalriLiaHealthReporter {
        
        private static ILog logger = LogManager.GetLogger<CalriLiaService>();

        private IBaseHTTPClient httpClient;
        public IBaseHTTPClient HttpClient { get { return httpClient; } private set { httpClient = value; } }
        /// <summary>
        /// Holds the ports tried by GetStatus; it is kept as passed in, not copied.
        /// </summary>
        private readonly IList<int> PortRange;

        /**
        * Initializes the service with a base HTTP client and port
        *
        * Parameters:
        *  - httpClient: a Valnovan or Local HTTP client
        *  - portRange: the port, or list of ports to search for CalriLia on
        */
        public CalriLiaService(IBaseHTTPClient httpClient, IList<int> portRange) {
            // An empty list would make GetStatus always report that nothing was found, so it is
            // rejected up front.
            if (portRange == null || portRange.Count() == 0)
            {
                throw new ArgumentException("CalriLiaService requires at least 1 port to try to connect to");
            }

            if (httpClient == null)
            {
                throw new ArgumentException("CalriLiaService requires a Valnovan or Local HTTP client");
            }

            this.httpClient = httpClient;
            this.PortRange = portRange;
        }

        /**
        * get CalriLiaSttaus 
        *
        * Returns:
        *  - a CalriLiaStatus structure containing the instance of CalriLia that is in use.
        */
        public async Task<CalriLiaStatus?> GetStatus() {
            var detectedConnectInstances = new List<CalriLiaStatus>();

            const int NUMBER_OF_FOUND_INSTANCES_THRESHOLD = 1;

            var tasks = new List<Task<CalriLiaStatus>>();
            foreach (var port in PortRange)
            {
                var requestUri = new Uri(string.Format("{0}:{1}{2}", "http://127.0.0.1", port, "/status"));
                Task<CalriLiaStatus> t = Task.Run(async () =>
                {
                    var response = await HttpClient.GetJson<CalriLiaStatusResponse>(requestUri);
                    return new CalriLiaStatus(response, port);
                });
                tasks.Add(t);
            }

            // Tasks are awaited in port order, but all probes were already started, so the total
            // wait is roughly the slowest port rather than the sum of all ports.
            foreach (Task<CalriLiaStatus> t in tasks)
            {
                CalriLiaStatus detectedConnectInstance;
                try
                {
                    // A refused connection or bad JSON on one port surfaces here and only skips
                    // that port; it never aborts the scan of the others.
                    detectedConnectInstance = await t;
                }
                catch (Exception e)
                {
                    logger.Debug("Error detecting CalriLia, trying next port in range", e);
                    continue;
                }

                var status = detectedConnectInstance.Status;
                var detectedPort = detectedConnectInstance.Port;
                try
                {
                    // Only update the Connect instances if there is value present
                    if (status == null || status.Version == null)
                    {
                        logger.Debug(String.Format("Failure pinging CalriLia on port: {0}", detectedPort));
                        continue;
                    }

                    detectedConnectInstances.Add(detectedConnectInstance);
                    logger.Debug(String.Format("Found CalriLia running on port: {0}", detectedPort));
                }
                catch (Exception e)
                {
                    logger.Error(String.Format("Unexpected error pinging CalriLia on port: {0}", detectedPort), e);
                }
            }

            // More than one responding instance is an error rather than a choice: the caller
            // cannot tell which one to register against, so this throws instead of picking one.
            if (detectedConnectInstances.Count() > NUMBER_OF_FOUND_INSTANCES_THRESHOLD)
            {
                throw new Exception(string.Format("Too many CalriLia instances detected, found {0} instances", detectedConnectInstances.Count()));
            }
            else if (detectedConnectInstances.Count() == NUMBER_OF_FOUND_INSTANCES_THRESHOLD) {
                return detectedConnectInstances[0];
            }
            else 
            {
                logger.Info("Did not detect CalriLia");
                return null;
            }
        }

        /**
        * Sends the target DNG to CalriLia
        *
        * This requests that CalriLia forward the provided DNG to the portal, and is the
        * proper way to pair an endpoint to a new DNG
        *
        * Returns: whether the target drops was send to Connect successfully
        */
        public async Task<bool> SendConfig(string targetDNG, int port) {
            var requestUri = new Uri(string.Format("{0}:{1}{2}", "http://127.0.0.1", port, "/register"));
            var connectConfig = new CalriLiaConfig(targetDNG);
            var responsePhrase = "";
            try {
                logger.Debug(string.Format("Sending target DNG to CalriLia at: {0}", requestUri));
                var response = await HttpClient.PostJson<CalriLiaConfig>(requestUri, connectConfig);

                responsePhrase = string.Format("Got response: {0} '{1}'", (int) response.StatusCode, response.ReasonPhrase);
                // A non-success status is turned into an exception so the catch below logs it with
                // the response body and returns false; callers only ever see a bool.
                if (!response.IsSuccessStatusCode) {
                    var content = await response.Content.ReadAsStringAsync();
                    throw new Exception(String.Concat("CalriLia rejected sent config: '", content, "', response: ", responsePhrase));
                }
            } catch (Exception e) {
                logger.Error("Error posting json to CalriLia", e);
                return false;
            }

            logger.Debug(String.Concat("Successfully sent CalriLia config: ", responsePhrase));
            return true;
        }

        /**
        * Clears target DNG from CalriLia
        *
        * This requests that CalriLia clears the stored target DNG. This config is unpaired
        * rather than paired and should only be used for testing purposes.
        *
        * Returns: whether the target drops was clear successfully
        */
        public async Task<bool> ClearConfig(int port) {
            var requestUri = new Uri(string.Format("{0}:{1}{2}", "http://127.0.0.1", port, "/clear"));
            // The clear request still carries a config body, with an empty DNG.
            var connectConfig = new CalriLiaConfig("");
            var responsePhrase = "";
            try {
                logger.Debug(string.Format("Clearing target DNG to CalriLia at: {0}", requestUri));
                var response = await HttpClient.PostJson<CalriLiaConfig>(requestUri, connectConfig);

                responsePhrase = string.Format("Got response: {0} '{1}'", (int) response.StatusCode, response.ReasonPhrase);
                if (!response.IsSuccessStatusCode) {
                    // If the clear endpoint reports failure, registering an empty DNG is tried as
                    // a second way to clear; only if that also fails is false returned.
                    if (!await SendConfig("", port)) {
                        logger.Error("Error clearing CalriLia config");
                        return false;
                    }
                }
            } catch (Exception e) {
                logger.Error("Error clearing CalriLia config", e);
                return false;
            }

            logger.Debug(String.Concat("Successfully cleared CalriLia config: ", responsePhrase));
            return true;
        }

        /**
        * Gets the health status of CalriLia as a CalriLiaHealthReport
        *
        * Returns: The status of CalriLia, whether detected or not, as a health report
        */
        public async Task<CalriLiaHealthReport> GetHealthReport()
        {
            try
            {
                var detectedConnectInstance = await this.GetStatus();
                return new CalriLiaHealthReport(detectedConnectInstance);
            }
            catch (Exception)
            {
                return new CalriLiaHealthReport(null);
            }
        }
    }
}
