using ObmeLia.Communication.RouteOptions;
using ObmeLia.Configuration;
using ObmeLia.Exceptions;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Web;

namespace ObmeLia.Web
{
    /// <summary>
    /// Client to the local device health process using HTTP.
    /// </summary>
    public class LocalHTTPClient : BaseHTTPClient
    {
        public LocalHTTPClient(ISerializeService serializeService, IAuthenticodeCertificateService authenticodeCertificateService, IConnectionService connectionService, IProcessInfoService processInfoService, IProcessService processService, RateLimitEnforcement rateLimitEnforcement, HttpClient client = null)
            : base(serializeService, authenticodeCertificateService, connectionService, processInfoService, processService, rateLimitEnforcement)
        {
            // A null client argument falls back to a new HttpClient.
            HttpClient = client ?? new HttpClient();
            // Set in the constructor, so every instance starts with the check enabled.
            EnforceValnovanSignedCheck = true;
        }

        /// <summary>
        /// Only allow local host connections from 127.0.0.1 or localhost
        /// </summary>
        public override bool CheckUriValidity(Uri requestUri) => requestUri.Host == "127.0.0.1" || requestUri.Host == "localhost";
    }
}
