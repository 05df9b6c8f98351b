namespace CreateAutorunEntry {

using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;

using ObmeLia.Logging;


class Program {
    private const string _autorunSubpath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string _deviceHealthKey = @"Software\Valnovan Device Health";
    private const string _autorunInitName = "autorun_initialized";
    private const string _elveMexAutorunName = "Valnovan Desktop.exe";
    private const string _trueString = "1";

    static readonly RegistryKey _registryBase = Registry.CurrentUser;

    private static readonly string _elveMexExe =
        System.Environment.GetFolderPath(System.Environment.SpecialFolder .ProgramFilesX86)
        + @"\ElveMex\Valnovan Desktop.exe";
    static ILog _logger = LogManager.GetLogger<Program>();


    // AUTO RUN ENTRY

    static void Main(string[] args) {
        LoggingUtilities.SetupUnhandledExceptionLogging(_logger);
        // The marker is checked first, so every later run is a no-op; it is written only when the
        // Run entry was stored, so a failed write is retried at the next run.
        if (!IsAutorunInitialized()) {
            // create an autorun key, whose job is just to start Valnovan Desktop at
            // the next login. This code mainly exists to allow us to mod already
            // working enviorments to use this new method for starting Valnovan Desktop
            _logger.Info("Autorun not initialized, creating entries");
            // The old entry is removed before the new one is added; a failed delete is logged and
            // ignored and does not stop setup.
            TryDeleteDeviceHealthAutorun();
            if (SetAutorunEntry()) {
                SetAutoRunInitialized();
                _logger.Info("Initialized autorun registry entries");
            }
            // now start Valnovan Desktop, unless it is already running
            if (!ElveMexIsRunning()) {
                _logger.Info("Valnovan Desktop not running, starting Valnovan Desktop");
                LaunchElveMex();
                _logger.Info("Valnovan Desktop started");
            }
        }
    }

    static bool IsAutorunInitialized() {
        return (GetKeyValue(_deviceHealthKey, _autorunInitName) == _trueString);
    }

    static String GetKeyValue(string baseKey, string name) {
        using (var key = _registryBase.OpenSubKey(baseKey)) {
            if (key == null) {
                return null;
            }
            try {
                // A value of a non-string kind makes the cast throw, which is caught and treated
                // as not initialized.
                return (string)(key.GetValue(name));
            } catch (Exception e) {
                _logger.Error(
                    $"Error getting key value (baseKey: {baseKey}, name: {name})",
                    e
                );
                return null;
            }
        }
    }

    static bool TrySetKeyValue(string baseKey, string name, string value) {
        // A missing key is created, so a first run on a fresh profile still succeeds; only
        // SetValue failures are caught and turn into false.
        var key = _registryBase.OpenSubKey(baseKey, writable: true) ??
                  _registryBase.CreateSubKey(baseKey, writable: true);
        using (key) {
            try {
                key.SetValue(name, value, RegistryValueKind.String);
                return true;
            } catch (Exception e) {
                _logger.Error(
                    $"Error setting key value (baseKey: {baseKey}, name:{name}, value: {value})",
                    e
                );
                return false;
            }
        }
    }

    static bool SetAutoRunInitialized() {
        return TrySetKeyValue(_deviceHealthKey, _autorunInitName, _trueString);
    }

    static bool SetAutorunEntry() {
        return TrySetKeyValue(_autorunSubpath, _elveMexAutorunName, _elveMexExe);
    }



    static bool ElveMexIsRunning() {
        // This is the process name without ".exe", unlike the value name used in the Run key.
        var procs = Process.GetProcessesByName("Valnovan Desktop");
        if (procs == null) { return false; }
        return procs.Any();
    }

    static void LaunchElveMex() {
        Process.Start( new ProcessStartInfo {
            FileName = _elveMexExe,
            UseShellExecute = false,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden,
        } );
    }

    // CLEANUP
    // this code makes sure that older ways of using Valnovan Desktop are not still
    // hanging around
    static bool TryDeleteDeviceHealthAutorun() {
        var key = _registryBase.OpenSubKey(_autorunSubpath, writable: true);
        // No Run key means there is no old entry to remove, so this counts as success.
        if (key == null) { return true; }
        using (key) {
            try {
                // A missing value is not an error, so repeated cleanup is harmless.
                key.DeleteValue("Valnovan Device Health.exe", throwOnMissingValue: false);
                return true;
            } catch (Exception e) {
                _logger.Error("Error deleting device health autorun key", e);
                return false;
            }
        }
    }

}
}
