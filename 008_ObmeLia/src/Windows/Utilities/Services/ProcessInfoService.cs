using System.Diagnostics;
using ObmeLia.Extensions;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services;

/// <summary>
/// The Windows process info service: names and versions from the executable file, owner and
/// elevation from the process token.
/// </summary>
public class ProcessInfoService : IProcessInfoService
{
    private static readonly ILog logger = LogManager.GetLogger<ProcessInfoService>();

    private readonly IProcessService processService;
    private readonly IRegistryService registryService;
    private readonly IUserService userService;
    private readonly IWin32Wrapper win32Wrapper;
    private readonly IMarshalWrapper marshalWrapper;

    public ProcessInfoService(IProcessService processService, IRegistryService registryService, IUserService userService,
        IWin32Wrapper win32Wrapper, IMarshalWrapper marshalWrapper)
    {
        this.processService = processService;
        this.registryService = registryService;
        this.userService = userService;
        this.win32Wrapper = win32Wrapper;
        this.marshalWrapper = marshalWrapper;
    }

    public string GetNameFromProcess(IProcess process)
    {
        // The executable's file name is preferred, and the process name is used only when no path
        // is available.
        var mainModuleFileName = process.GetMainModuleFileName();
        return string.IsNullOrEmpty(mainModuleFileName) ? process.ProcessName : Path.GetFileName(mainModuleFileName);
    }

    public string GetVersionFromProcess(IProcess process)
    {
        var mainModuleFileName = process.GetMainModuleFileName();
        if (string.IsNullOrEmpty(mainModuleFileName))
        {
            logger.Error("Error getting version from process: unable to get path to process");
            return null;
        }

        return FileVersionInfo.GetVersionInfo(mainModuleFileName).ProductVersion;
    }

    /// <summary>
    /// True when the process runs elevated, that is, with the Administrators group enabled in its
    /// token. A process that cannot be opened gives false.
    /// </summary>
    public bool IsAdministrator(IProcess process)
    {
        var identity = processService.GetProcessTokenIdentity(process.Id);
        return identity != null && ServicePrivilegeCheck.HasAdministrativeRights(identity);
    }

    public string GetUserSidFromProcess(IProcess process)
    {
        return processService.GetProcessUserSid(process.Id);
    }

    public string GetUserSidFromCurrentProcess()
    {
        return userService.GetCurrentUserSid();
    }
}
