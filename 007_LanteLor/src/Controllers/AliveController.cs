/*
 * Answers GET requests on the alive route by passing them through the shared controller base to an
 * injected AliveHandler. The base first enforces each of the handler's route options, then lets
 * the handler fill an adapter response, then copies that response to the ASP.NET response. OPTIONS
 * requests on this route come from the base.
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
    [Route("alive")]
    [ApiController]
    public class AliveController : ValnovanControllerBase
    {
        private readonly AliveHandler _handler;
        protected override ILog Logger { get; } = LogManager.GetLogger<AliveController>();
        /// <summary>
        /// The base enforces these options on every request to this controller, including OPTIONS.
        /// </summary>
        protected override IEnumerable<RouteOption> HandlerRouteOptions => _handler.RouteOptions;
        
        public AliveController(AliveHandler handler, IConnectionService connectionService, IProcessService processService, IProcessInfoService processInfoService, IAuthenticodeCertificateService authenticodeCertificateService = null) : base(connectionService, processService, processInfoService, authenticodeCertificateService)
        {
            _handler = handler;
        }

        [HttpGet]
        public async Task Get()
        {
            await PerformGet(_handler);
        }
    }
}
