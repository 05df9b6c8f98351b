using System.Net;

namespace ObmeLia.Health
{
    /// <summary>
    /// The outcome of posting a report to the endpoint health service.
    /// </summary>
    public class DeviceHealthReportResult
    {
        public bool Success { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public string ReasonPhrase { get; set; }

        /// <summary>
        /// The newer application release the service announced in its reply, if any.
        /// </summary>
        public string AvailableUpdateVersion { get; set; }
    }
}
