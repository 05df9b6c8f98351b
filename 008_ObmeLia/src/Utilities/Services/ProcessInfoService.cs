using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services.Package;
using System;
using System.IO;
using System.Linq;

namespace ObmeLia.Utilities.Services;

public class ProcessInfoService : IProcessInfoService
{
    private static ILog logger = ObmeLia.Logging.LogManager.GetLogger<ProcessInfoService>();

    private readonly IPackageManagerService packageManagerService;

    public ProcessInfoService(IPackageManagerService packageManagerService = null)
    {
        this.packageManagerService = packageManagerService ?? PackageManagerServiceFactory.Create();
    }

    public string GetUserSidFromCurrentProcess()
    {
        return null; // not used
    }

    public string GetNameFromProcess(IProcess process)
    {
        // The path of the main module is preferred, and the process name is used only when no path
        // is available.
        string name = process.ProcessName;
        string mainModuleFileName = process.GetMainModuleFileName();
        if (!string.IsNullOrEmpty(mainModuleFileName))
        {
            name = Path.GetFileName(mainModuleFileName);
        }

        if (!string.IsNullOrEmpty(name))
        {
            // When while retrieving the process path and process name we may get the path and name with parameters (e.g. /user/bin/firefox <url>)
            // we either need to trim off the trailing parameter or exclude them. Since firefox only accepts space as delimiters for its parameters,
            // we split the path and name by space until we find the actual process name.
            var nameAndParameters = name.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // With options that remove empty entries, an all-space name gives no parts, so the
            // name is kept as it was.
            name = nameAndParameters.Length > 0 ? nameAndParameters[0] : name;
        }

        return name;
    }

    public string GetVersionFromProcess(IProcess process)
    {
        // check if the path to the process is available
        var mainModuleFileName = process.GetMainModuleFileName();
        if (string.IsNullOrEmpty(mainModuleFileName))
        {
            logger.Error("Error getting version from process: unable to get path to process");
            return null;
        }

        // get the package name that owns the file that we got from the pid
        var foundPackageName = packageManagerService.GetPackageFromPackageFile(mainModuleFileName);
        if (string.IsNullOrEmpty(foundPackageName))
        {
            logger.Debug($"Unable to get version for process: file {mainModuleFileName} doesn't map to a package");
            return null;
        }

        // request the package manager service to get the version for that package it owns
        return packageManagerService.GetVersionFromPackage(foundPackageName);
    }

    public bool IsAdministrator(IProcess process)
    {
        try
        {
            // Only an owner of exactly root counts, and an owner that cannot be read gives false.
            return process.ProcessOwner == "root";
        }
        catch
        {
            // there might be process running on elevated privileges we don't have access to (snap processes for example)
            return false;
        }
    }

    public string GetUserSidFromProcess(IProcess process)
    {
        return null; // not used
    }
}
