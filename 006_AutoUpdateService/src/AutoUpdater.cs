/*
 * Runs one self-update of an agent. UpdateAsync reloads the update policy, reads application data
 * from an appcast, and asks CheckForUpdate whether the OS and the installed agent qualify. If they
 * do, it downloads the installer into a new temp folder and checks both its signature and its
 * location. It then stops the watchdog and any running agent and runs the installer through
 * cmd.exe. Errors are logged and turned into a false result, and the temp folder is deleted in a
 * finally block whatever the outcome.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AutoUpdateService.Appcast;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using ObmeLia.Extensions;
using ObmeLia.Utilities;

public class AutoUpdater : UpdaterBase
{
    /// <summary>
    /// Pause between watchdog stop attempts: ten attempts with nine pauses give up to nine minutes
    /// of waiting before the update is abandoned.
    /// </summary>
    private const int AGENT_WATCHDOG_STOP_SLEEP_TIMEOUT_SECONDS = 60;

    private static readonly ILog s_log = LogManager.GetLogger<AutoUpdater>();
    private readonly UpdateService _clientInformation;
    private readonly IFileService _fileService;
    private readonly SignatureChecker _signatureChecker;
    private readonly ISystemService _sys;
    private readonly IRegistryService _reg;
    private readonly IProcessService _process;
    private readonly IThread _thread;
    private readonly AppcastProvider _appcastProvider;
    private readonly UpdatePolicy _updatePolicy;

    public AutoUpdater(
        UpdateService clientInformation,
        IFileService fileService,
        ISystemService sys,
        IRegistryService reg,
        SignatureChecker signatureChecker,
        IProcessService process,
        AppcastProvider appcastProvider,
        UpdatePolicy updatePolicy,
        IThread thread)
    {
        this._clientInformation = clientInformation;
        _fileService = fileService;
        this._signatureChecker = signatureChecker;
        _clientInformation = clientInformation;
        this._sys = sys;
        this._reg = reg;
        this._process = process;
        this._appcastProvider = appcastProvider;
        this._updatePolicy = updatePolicy;
        this._thread = thread;
    }

    /// <summary>
    /// True only when the OS meets the appcast's minimum and the installed agent is strictly older
    /// than the appcast version; for example, installed 2.1.0 against appcast 2.1.0 gives CompareTo
    /// 0 and no update. Version strings that System.Version cannot parse throw here, and
    /// UpdateAsync catches that.
    /// </summary>
    public bool CheckForUpdate(IApplicationDataModel applicationData)
    {
        // The registry-derived Windows version is turned into a string and parsed again so that it
        // can be compared as a System.Version.
        Version currentWindowsVersion = new Version(RegistryUtilities.GetWindowsVersion(_sys, _reg).ToString());
        Version minimumSystemVersionFromAppcast = new Version(applicationData.MinimumSystemVersion);

        // Determine if the update's minimum OS version is the same or lower than the system's installed OS version
        if (minimumSystemVersionFromAppcast.CompareTo(currentWindowsVersion) > 0)
        {
            s_log.Debug("Unable to run because system/appcast mismatch" +
                        " -- the agent's minimum required OS version is higher than the OS version you are running");
            return false;
        }

        string pathToAgentExe = GetPathToAgentExe();
        // The installed version is the product version of the agent executable found in this
        // application's base directory.
        Version currentAgentVersion = new Version(_fileService.GetProductVersionFromPath(pathToAgentExe));
        Version appcastVersion = new Version(applicationData.Version);

        // Determine if the update's version number is higher than the agent's current version number
        if (currentAgentVersion.CompareTo(appcastVersion) >= 0)
        {
            s_log.Debug("Auto update did not run because the agent version reported in the appcast " +
                "does not seem to be newer than the currently installed agent");
            return false;
        }

        return true;
    }

    private string GetPathToAgentExe()
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ObmeLia.Configuration.Constants.AutoUpdater.DeviceHealthApplicationExecutable);
    }

    public async Task<bool> UpdateAsync(string appCastUrl)
    {
        // An empty string means no temp folder was created, so the finally block skips deletion
        // when the run stops before the download step.
        string tempDirectory = "";
        bool result = false;
        try
        {
            try
            {
                // The policy is reloaded at the start of every run, and its watchdog and
                // file-location checks are used later in the same run.
                _updatePolicy.Reload();
                var appData = await _clientInformation.GetApplicationDataFromAppcast(appCastUrl);
                if (appData == null)
                {
                    s_log.Error("Unable to read the application data from the appcast!");
                    // Returning here still runs the finally block, and with tempDirectory empty
                    // nothing is deleted.
                    return false;
                }

                s_log.Info(string.Format("Application data from the appcast: {0}", appData));
                if (!CheckForUpdate(appData))
                {
                    s_log.Info("No applicable update found in the appcast.");
                    result = false;
                }
                else
                {
                    s_log.Info("Downloading signature from the appcast!");
                    tempDirectory = _fileService.GetTempFolderPath(true);
                    // An empty path counts as failure; the exception falls into the general catch
                    // below, which sets the result to false.
                    if (tempDirectory.Length <= 0)
                    {
                        throw new Exception("Unable to create the temp folder " + tempDirectory + "!");
                    }

                    s_log.Info("Downloading the update to " + tempDirectory + "...");
                    string installerPath = await _clientInformation.DownloadFileFromAppcast(appData.Url, tempDirectory);
                    s_log.Info("Downloaded update: " + installerPath);
                    // The signature is checked before anything is stopped, so a rejected installer
                    // leaves the watchdog and agent untouched.
                    if (!VerifySignature(installerPath, appData.WindowsDsaSignature))
                    {
                        s_log.ErrorAndReport("Unable to verify the signature of the update!", new Exception("Unable to verify the signature of the update!"));
                        result = false;
                    }
                    else
                    {
                        // This can block for several minutes. On failure the throw is caught
                        // below, the result becomes false, and the temp folder is still cleaned
                        // up.
                        if (!AttemptAgentWatchdogStop())
                        {
                            throw new Exception("Agent does not seem to be in a state that can be updated! Skipping update!");
                        }

                        s_log.Info("Agent watchdog stopped.");
                        if (_process.IsRunning("HealthAgent"))
                        {
                            s_log.Info("Agent is still running, stopping it.");
                            await _appcastProvider.StopAgentAsync();
                        }

                        // The overall result is the installer's outcome, unless deleting the temp
                        // folder later fails.
                        result = ApplyPatch(installerPath);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation gets only a warning, unlike other errors, but the result is still
                // false.
                s_log.Warn("Task cancelled. Ignore unless this happens repeatedly.");
                result = false;
            }
            catch (Exception ex)
            {
                s_log.Error($"Error ocurred while validating and downloading the patch", ex);
                result = false;
            }
        }
        finally
        {
            try
            {
                // A failed deletion forces the result to false even when the patch itself was
                // applied successfully.
                if (tempDirectory.Length > 0 && !_fileService.DeleteTempFolder(tempDirectory))
                {
                    s_log.Error($"Unable to delete component folder {tempDirectory}");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                s_log.Error("Error ocurred while deleting temp folder", ex);
                result = false;
            }
        }

        return result;
    }

    /// <summary>
    /// The installer runs through cmd /C with its path in quotes, so paths with spaces stay one
    /// argument; only exit code 0 counts as success.
    /// </summary>
    private bool ApplyPatch(string pathOfInstallerFile)
    {
        s_log.Info($@"Attempting to install {pathOfInstallerFile}");
        string commandExe = Environment.SystemDirectory + @"\cmd.exe";
        string arguments = $@" /C ""{pathOfInstallerFile}""";
        int commandReturn = _process.RunCommandGetExitCode(commandExe, arguments);
        if (commandReturn == 0)
        {
            return true;
        }

        s_log.ErrorAndReport(string.Format("Update application failed with exit code {0}", commandReturn), null);
        return false;
    }

    /// <summary>
    /// Makes up to ten stop attempts. After each failure for stopCount 0 through 8 it sleeps 60
    /// seconds; the tenth failure, at stopCount 9, skips the sleep and ends the loop with false.
    /// </summary>
    private bool AttemptAgentWatchdogStop()
    {
        int stopCount = 0;

        while (stopCount < 10)
        {
            if (TryStopAgentWatchdog())
            {
                s_log.Debug("Agent watchdog no longer running, continuing update");
                return true;
            }

            if (stopCount < 9)
            {
                s_log.Info(string.Format("Agent watchdog not stopping, waiting {0} seconds", AGENT_WATCHDOG_STOP_SLEEP_TIMEOUT_SECONDS));
                _thread.Sleep((int) TimeSpan.FromSeconds(AGENT_WATCHDOG_STOP_SLEEP_TIMEOUT_SECONDS).TotalMilliseconds);
            }

            stopCount++;
        }

        return false;
    }

    /// <summary>
    /// When the policy says the watchdog need not be stopped, this counts as already stopped and
    /// the update goes ahead at once.
    /// </summary>
    private bool TryStopAgentWatchdog()
    {
        if (!_updatePolicy.ShouldStopWatchdog())
        {
            return true;
        }

        return _updatePolicy.TryStopWatchdog();
    }

    #region Patch Validation
    /// <summary>
    /// Hashes the installer with SHA-512 and checks that hash against the base64 signature from the
    /// appcast. The installer path must also pass the policy's location check. Any exception while
    /// reading or verifying is reported and gives false.
    /// </summary>
    private bool VerifySignature(string pathOfInstallerFile, string fileSignature)
    {
        try
        {
            byte[] installFileRawBytes;
            // The stream is closed once hashing finishes, before verification runs.
            using (Stream installFileStream = _fileService.OpenRead(pathOfInstallerFile))
            {
                installFileRawBytes = _signatureChecker.HashFileSHA512(installFileStream);
            }
                
            var verifyHashBytes = _signatureChecker.DecryptBase64StringTo64ByteSize(fileSignature);
            var signatureCheck = _signatureChecker.VerifyHash(installFileRawBytes, verifyHashBytes);
            var fileCheck = _updatePolicy.IsFileInValidLocation(pathOfInstallerFile);

            // Both checks must pass; a valid signature on a file in a disallowed location is still
            // rejected.
            return (signatureCheck && fileCheck);
        }
        catch (Exception ex)
        {
            s_log.ErrorAndReport("Signature verification error", ex);
            return false;
        }
    }

    #endregion
}
