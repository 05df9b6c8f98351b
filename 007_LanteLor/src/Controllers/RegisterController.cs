/*
 * Answers POST requests on the register route by passing them through the shared controller base
 * to an injected RegisterHandler. The base enforces each of the handler's route options in order
 * before the handler runs, so the handler is not reached when an enforcement throws. The adapter
 * response the handler fills is then copied to the ASP.NET response.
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
    [Route("register")]
    [ApiController]
    public class RegisterController : ValnovanControllerBase
    {
        private readonly RegisterHandler _handler;
        protected override ILog Logger { get; } = LogManager.GetLogger<RegisterController>();
        protected override IEnumerable<RouteOption> HandlerRouteOptions => _handler.RouteOptions;

        public RegisterController(RegisterHandler handler, IConnectionService connectionService, IProcessService processService, IProcessInfoService processInfoService, IAuthenticodeCertificateService authenticodeCertificateService = null) : base(connectionService, processService, processInfoService, authenticodeCertificateService)
        {
            _handler = handler;
        }

        [HttpPost]
        public async Task Post()
        {
            await PerformPost(_handler);
        }
    }
}
