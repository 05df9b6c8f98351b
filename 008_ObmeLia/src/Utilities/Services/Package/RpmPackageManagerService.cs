/*
 * Queries and removes packages on rpm-based systems through the process service. rpm -q
 * --whatprovides finds the package that owns a file. rpm -qi supplies its version. The exit code
 * of rpm -q decides whether it is installed. yum remove -y uninstalls the device-health package.
 * The two query methods catch InvalidOperationException, log it and return null, and removal logs
 * and swallows any exception.
 */
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObmeLia.Utilities.Services.Package
{
    public class RpmPackageManagerService : IPackageManagerService
    {
        private readonly IProcessService processService;
        private static readonly ILog logger = LogManager.GetLogger<RpmPackageManagerService>();

        public RpmPackageManagerService(IProcessService processService = null)
        {
            this.processService = processService ?? new ProcessService();
        }

        public string GetPackageFromPackageFile(string packageFilePath)
        {
            try
            {
                string commandOutput = processService.RunCommandGetOutput("rpm", $"-q --whatprovides \"{packageFilePath}\"", true);
                // The whole trimmed output is returned as the package name, with no further
                // parsing.
                return commandOutput.Trim();
            }
            catch (InvalidOperationException e)
            {
                logger.Debug("No package found associated with " + packageFilePath, e);
            }
            return null;
        }

        public string GetVersionFromPackage(string package)
        {
            try
            {
                string commandOutput = processService.RunCommandGetOutput("rpm", $"-qi \"{package}\"", true);
                // Needs a digit followed by at least one more digit or dot, so "Version     :
                // 9.1.1" gives "9.1.1" and trailing letters are cut off.
                string versionRegex = @"^Version\s*:\s*([0-9][0-9.]+)";
                // Get line that returns version info
                var version_info = commandOutput.Split('\n')
                    .Select(line => Regex.Match(line, versionRegex))
                    .FirstOrDefault(m => m.Success);

                // have to do .Groups[1] for the second position in `rpm -qi gcc` - i.e.,
                // `^Version     : 9.1.1` returns two positions in the match result, and you
                // need the second
                if (version_info != null)
                {
                    return version_info.Groups[1].Value;
                }
            }
            catch (InvalidOperationException e)
            {
                logger.Error("Error obtaining version information for package " + package, e);
            }
            return null;
        }


        public bool IsPackageInstalled(string package)
        {
            if (string.IsNullOrEmpty(package) || package.Any(c => char.IsWhiteSpace(c)))
            {
                throw new ArgumentException("Error: attempting to remove bad package " + package);
            }
            // Exit code 0 from rpm -q means installed; unlike the apt variant, exceptions from the
            // process service are not caught here.
            int exitCode = processService.RunCommandGetExitCode("rpm", $"-q {package}");
            return exitCode == 0;
        }

        public void RemoveDhaPackage()
        {
            try
            {
                // The -y flag lets yum remove the package without a confirmation prompt.
                processService.RunCommandGetOutput("yum", "remove -y valnovan-device-health", true);
            }
            catch (Exception e)
            {
                logger.Error("Error removing package valnovan-device-health", e);
            }
        }
    }
}
