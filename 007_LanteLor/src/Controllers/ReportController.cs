/*
 * Serves the report route with two handlers. POST goes to the secure report handler and GET to the
 * plain report handler, and both pass through the shared controller base. The base takes route
 * options from a single property, so both verbs, and inherited OPTIONS, enforce the same set of
 * options before a handler runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObmeLia.Communication.Handlers;
using ObmeLia.Communication.RouteOptions;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using Microsoft.AspNetCore.Mvc;

namespace LanteLor.Controllers
{
    [Route("report")]
    [ApiController]
    public class ReportController : ValnovanControllerBase
    {
        private readonly ReportHandler _reportHandler;
        private readonly SecureReportHandler _secureReportHandler;
        protected override ILog Logger { get; } = LogManager.GetLogger<ReportController>();
        /// <summary>
        /// Only the secure handler's options are returned, so the GET path served by _reportHandler
        /// is gated by the secure handler's route options rather than its own.
        /// </summary>
        protected override IEnumerable<RouteOption> HandlerRouteOptions => _secureReportHandler.RouteOptions;

        public ReportController(
            ReportHandler reportHandler, 
            SecureReportHandler secureReportHandler,
            IConnectionService connectionService, 
            IProcessService processService, 
            IProcessInfoService processInfoService, 
            IAuthenticodeCertificateService authenticodeCertificateService = null
            ) : base(connectionService, processService, processInfoService, authenticodeCertificateService)
        {
            _reportHandler = reportHandler;
            _secureReportHandler = secureReportHandler;
        }

        [HttpPost]
        public async Task SecureReport()
        {
            await PerformPost(_secureReportHandler);
        }

        [HttpGet]
        public async Task Report()
        {
            await PerformGet(_reportHandler);
        }
    }
}
