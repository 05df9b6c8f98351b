using System.Net.Http;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;

namespace ObmeLia.Web
{
    /// <summary>
    /// Client to the Valnovan cloud services: only Valnovan service hosts over https, and the
    /// server's certificate must chain to a pinned CA.
    /// </summary>
    public class ValnovanHTTPClient : BaseHTTPClient
    {
        public ValnovanHTTPClient(ISerializeService serializeService, IServerCertificateService serverCertificateService,
            IAuthenticodeCertificateService authenticodeCertificateService, IConnectionService connectionService,
            IProcessInfoService processInfoService, IProcessService processService,
            RateLimitEnforcement rateLimitEnforcement = null)
            : base(serializeService, authenticodeCertificateService, connectionService, processInfoService, processService,
                rateLimitEnforcement)
        {
            HttpClient = new HttpClient(new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = serverCertificateService.ServerCertificateValidation
            });
        }

        public override bool CheckUriValidity(Uri requestUri) => WebUtilities.IsValidValnovanUri(requestUri);
    }
}
