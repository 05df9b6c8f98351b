/*
 * Maps each RouteOption value to a new enforcement object that checks it, passing each one only
 * the services it uses. A value without a case here throws ArgumentException, so adding an option
 * requires adding its case.
 */
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using System;

namespace ObmeLia.Communication.RouteOptions
{
    public static class RouteOptionMethods
    {
        public static IRouteOptionEnforcement Enforcement(this RouteOption option, IAuthenticodeCertificateService authenticodeCertificateService,
            IConnectionService connectionService, IProcessInfoService processInfoService, IProcessService processService)
        {
            switch (option)
            {
                case RouteOption.EvteDex:
                    return new EvteDexEnforcement();
                case RouteOption.ValnovanSigned:
                    return new ValnovanSignedEnforcement(authenticodeCertificateService, connectionService, processInfoService, processService);
                case RouteOption.CallerUidMatch:
                    // The expected SID is read from the current process each time this is called,
                    // so callers are compared against the user running this process.
                    return new CallerUidMatchEnforcement(processInfoService.GetUserSidFromCurrentProcess(), connectionService, processInfoService);
                default:
                    throw new ArgumentException("Each route option must have an enforcement");
            }
        }
    }
}
