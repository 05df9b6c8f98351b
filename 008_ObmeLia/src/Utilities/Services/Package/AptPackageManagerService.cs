/*
 * Queries and removes packages on dpkg/apt systems by running command-line tools through the
 * process service and parsing their text output. dpkg -S maps a file to its owning package. dpkg
 * -s supplies the version and the install status. apt remove uninstalls the device-health package.
 * Most failures are logged or swallowed and turned into null, an empty string or false, while
 * IsPackageInstalled throws on an empty name or one that contains whitespace.
 */
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObmeLia.Utilities.Services.Package
{
    public class AptPackageManagerService : IPackageManagerService
    {
        private readonly IProcessService processService;
        private static readonly ILog logger = LogManager.GetLogger<AptPackageManagerService>();
        /// <summary>
        /// Passed to apt so debconf runs in noninteractive mode and asks no questions during
        /// removal.
        /// </summary>
        private readonly Dictionary<string, string> aptEnvironmentVariables = new()
        {
            { "DEBIAN_FRONTEND", "noninteractive" }
        };

        public AptPackageManagerService(IProcessService processService = null)
        {
            this.processService = processService ?? new ProcessService();
        }

        public string GetPackageFromPackageFile(string packageFilePath)
        {
            try
            {
                string commandOutput = processService.RunCommandGetOutput("dpkg", $"-S {packageFilePath}", true);
                // Captures the text before the first colon, so a line such as "coreutils:
                // /usr/bin/ls" gives "coreutils"; without a match null is returned.
                string packageRegex = @"^([a-zA-Z0-9][a-zA-Z0-9+-.]+):";
                Match match = Regex.Match(commandOutput.Trim(), packageRegex);
                if (match.Success)
                {
                    // Removes the Package name from the string ie, "package:", would return "package"
                    return match.Groups[1].Value;
                }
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
                string[] lines = processService.RunCommandGetOutput("dpkg", $"-s {package}", true).Split('\n');
                // Substring(9) drops the "Version: " prefix; if no such line exists, an empty
                // string is returned.
                string versionLine = lines.FirstOrDefault(l => l.StartsWith("Version: "))?.Substring(9).Trim();

                if (string.IsNullOrEmpty(versionLine))
                {
                    return "";
                }
                string version = @"^(\d+(\.\d+)*)";
                // Keeps only the leading dotted digits, so "8.32-4.1ubuntu1" gives "8.32"; a
                // version that does not start with a digit is returned whole.
                Match match = Regex.Match(versionLine, version);
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
                return versionLine;
            }
            catch (InvalidOperationException e)
            {
                logger.Error("Error obtaining version information for package " + package, e);
                return null;
            }
        }

        public bool IsPackageInstalled(string package)
        {
            // The name is inserted unquoted into the dpkg arguments, so empty names and names with
            // whitespace are refused up front.
            if (string.IsNullOrEmpty(package) || package.Any(c => char.IsWhiteSpace(c)))
            {
                throw new ArgumentException("Error: attempting to remove bad package " + package);
            }
            try
            {
                string status = processService.RunCommandGetOutput("dpkg", $"-s {package}", true);
                // Only the exact "install ok installed" status counts, and any exception from
                // running dpkg is treated as not installed.
                return status.Contains("Status: install ok installed");
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void RemoveDhaPackage()
        {
            try
            {
                // Errors are logged and not rethrown, so callers learn the outcome only by calling
                // IsPackageInstalled afterwards.
                processService.RunCommandGetOutputWithEnvironment("apt", "remove -y valnovan-device-health", true, aptEnvironmentVariables);
            }
            catch (Exception e)
            {
                logger.Error("Error removing package valnovan-device-health", e);
            }
        }
    }
}
