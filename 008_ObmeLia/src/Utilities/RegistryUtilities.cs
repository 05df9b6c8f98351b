using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ObmeLia.Configuration;
using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.Remediation;
using ObmeLia.Utilities.Services;
using Microsoft.Win32;

namespace ObmeLia.Utilities
{
    public static partial class RegistryUtilities
    {
        public const string UNINSTALL_REGISTRY_32_BIT = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string UNINSTALL_REGISTRY_64_BIT = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string DisabledErrorReportingKey = "DisableErrorReporting";
        private const string DisplayName = "DisplayName";
        private const string DisplayVersion = "DisplayVersion";
        internal const string UserRegistryKey = @"SOFTWARE\LanteLor";
        internal const string MachineRegistryKey = @"SOFTWARE\Valnovan\LanteLor";

        private static readonly ILog logger = LogManager.GetLogger(nameof(RegistryUtilities));

        /// <summary>
        /// Retrieves the program ID corresponding to the given URI scheme for a browser from the registry
        /// </summary>
        /// <param name="protocol">the url protocol to retrieve the program for (https, ms-teams-prelogin, etc)</param>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>browser program ID</returns>
        public static string GetProgramIdForUriProtocol(string protocol, IRegistryService registryService)
        {
            return registryService.RetrieveSubKeyRegistryValue(Registry.CurrentUser,
                $@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\{protocol}\UserChoice", "ProgId");
        }

        /// <summary>
        /// Set whether users have opted in or out to error-reporting
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <param name="isEnabled">true if error-reporting is enabled, false if disabled</param>
        public static void SetIsErrorReportingEnabledUserPreference(IRegistryService registryService, bool isEnabled)
        {
            // Stored as a disable flag, so true writes "0" and false writes "1", matching the
            // inverted read above.
            registryService.SetRegistryValue(Registry.CurrentUser, UserRegistryKey, DisabledErrorReportingKey, isEnabled ? "0" : "1");
        }

        /// <summary>
        /// Retrieves from the registry whether the user has opted in or out to error-reporting
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>true if error-reporting is enabled, false if disabled, null if setting is not found</returns>
        public static bool? GetIsErrorReportingEnabledUserPreference(IRegistryService registryService)
        {
            return GetIsErrorReportingEnabled(() => registryService.RetrieveSubKeyRegistryValue(
                Registry.CurrentUser, UserRegistryKey, DisabledErrorReportingKey));
        }

        /// <summary>
        /// Retrieves from the registry whether the device is setup to opt in or out to
        /// error-reporting
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>true if error-reporting is enabled, false if disabled, null if setting is not found</returns>
        public static bool? GetIsErrorReportingEnabledMachinePreference(IRegistryService registryService)
        {
            return GetIsErrorReportingEnabled(() => registryService.RetrieveSubKeyRegistryValue(
                RegistryHive.LocalMachine, RegistryView.Registry64, MachineRegistryKey, DisabledErrorReportingKey));
        }

        /// <summary>
        /// Retrieves from the registry whether the user or device administrator has opted in or out to
        /// error-reporting
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>
        /// <c>true</c> if error-reporting is enabled; <c>false</c> if disabled; <c>true</c> if setting is not found
        /// </returns>
        public static bool GetIsErrorReportingEnabled(IRegistryService registryService)
        {
            // The machine setting takes precedence. The user setting is read only when the machine
            // value is absent or unreadable, and when both are absent reporting is enabled by
            // default.
            var isEnabled = GetIsErrorReportingEnabledMachinePreference(registryService);
            if (!isEnabled.HasValue)
            {
                isEnabled = GetIsErrorReportingEnabledUserPreference(registryService);
            }

            return isEnabled ?? true;
        }

        /// <summary>
        /// The stored value is inverted: only "1" means disabled. Any other non-empty text, such as
        /// "0" or "yes", means enabled. Null or empty means not set, and a failed read also returns
        /// null, so the caller falls through to the next source.
        /// </summary>
        private static bool? GetIsErrorReportingEnabled(Func<string> getRegistryValue)
        {
            try
            {
                var isEnabled = default(bool?);
                var enabled = getRegistryValue();
                return !string.IsNullOrEmpty(enabled) ? enabled != "1" : isEnabled;
            }
            catch
            {
                return null;
            }
        }
        
        public static IWindowsVersion GetWindowsVersion(ISystemService systemService, IRegistryService registryService)
        {
            var deviceFamilyVersion = systemService.GetDeviceFamilyVersion();
            var releaseId = registryService.RetrieveSubKeyRegistryValue(
                Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId");
            // Throws if the device family version is not a valid unsigned integer.
            return new WindowsVersion(ulong.Parse(deviceFamilyVersion), releaseId);
        }

        /// <summary>
        /// Determines the path of a program to a program ID (i.e. Chrome.HTML)
        /// </summary>
        /// <param name="programId">the program id to determine the path for</param>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>the executable path, empty string on error</returns>
        public static string GetExecutablePathFromProgramId(string programId, IRegistryService registryService)
        {
            // Any failure here returns an empty string, including a missing command value, which
            // throws on ToLowerInvariant.
            try
            {
                var commandValue = registryService.RetrieveSubKeyRegistryValue(
                    Registry.ClassesRoot, $@"{programId}\shell\open\command", string.Empty);
                const string extension = ".exe";
                // The result is lowercased, so callers always get a lowercase path. All quotes are
                // stripped, not just those around the path.
                var pathWithExtension = commandValue.ToLowerInvariant().Replace("\"", "");
                if (pathWithExtension.EndsWith(extension))
                {
                    return pathWithExtension;
                }

                // Handles a command with arguments after the path. Example: "C:\App\app.exe"
                // --flag becomes c:\app\app.exe --flag after lowercasing and quote removal, and is
                // cut just after the last ".exe" to c:\app\app.exe. With no ".exe" at all,
                // LastIndexOf gives -1, Substring is asked for 3 characters, and the result is the
                // first three characters of the command.
                var pathWithoutArgs = pathWithExtension.Substring(0, pathWithExtension.LastIndexOf(extension, StringComparison.Ordinal) + extension.Length);
                return pathWithoutArgs;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds all of the applications installed on the box via the registry
        /// using the application displayed name
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>installed application display names</returns>
        public static IEnumerable<string> FindInstalledProgramDisplayNames(IRegistryService registryService)
        {
            
            return SearchSubkeysAndReturnValues(RegistryHive.LocalMachine, RegistryView.Registry64,
                    UNINSTALL_REGISTRY_64_BIT, DisplayName, registryService)
                .Concat(SearchSubkeysAndReturnValues(RegistryHive.LocalMachine, RegistryView.Registry32,
                    UNINSTALL_REGISTRY_32_BIT, DisplayName, registryService)).Distinct();
        }

        private static List<string> SearchSubkeysAndReturnValues(RegistryHive hive, RegistryView view,
            string subkeyName, string desiredValueName, IRegistryService registryService)
        {
            return registryService.GetSubkeyNamesOfTopLevelKey(hive, view, subkeyName)
                .Select(skn =>
                    registryService.RetrieveSubKeyRegistryValue(hive, view, subkeyName + @"\" + skn,
                        desiredValueName)).Where(v => !string.IsNullOrWhiteSpace(v)).ToList();
        }

        /// <summary>
        /// Retrieves a version of the program identified by name from the registry
        /// </summary>
        /// <param name="programName">the program name to determine the version for</param>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <param name="exactProgramNameMatch">if true, program name must exactly match</param>
        /// <returns>program version</returns>
        public static string RetrieveAppVersion(string programName, IRegistryService registryService, bool exactProgramNameMatch = true)
        {
            // The 64-bit uninstall list is searched first. The 32-bit list is consulted only when
            // no version was found there, including when the 64-bit match had an empty
            // DisplayVersion.
            switch (programName)
            {
                case null:
                case "":
                    return string.Empty;
                case "Internet Explorer":
                {
                    // This is the Software Version, not the Shell Version
                    return registryService.RetrieveSubKeyRegistryValue(
                        Registry.LocalMachine, @"SOFTWARE\Microsoft\Internet Explorer", "svcVersion");
                }
                default:
                {
                    var version = SearchSubkeysAndReturnVersion(RegistryView.Registry64,
                        UNINSTALL_REGISTRY_64_BIT, programName, registryService, exactProgramNameMatch);
                    return string.IsNullOrEmpty(version)
                        ? SearchSubkeysAndReturnVersion(RegistryView.Registry32,
                            UNINSTALL_REGISTRY_32_BIT, programName, registryService, exactProgramNameMatch)
                        : version;
                }
            }
        }

        /// <summary>
        /// Search subkeys to find the <paramref name="desiredValueName"/> under <paramref name="subkeyName"/>
        /// </summary>
        /// <param name="hive">the registry hive</param>
        /// <param name="view">the registry view</param>
        /// <param name="subkeyName">the registry subkey to find name/value pairs under</param>
        /// <param name="subkeyStructureFilter">subkey structure filter that the value <c>desiredSubkeyName</c> nests under</param>
        /// <param name="desiredSubkeyName">the subkey name that has the value we want</param>
        /// <param name="desiredValueName">the value name to retrieve the value of</param>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>the value for the <paramref name="desiredValueName"/> of a subkey under <paramref name="subkeyName"/>
        /// containing the <paramref name="subkeyStructureFilter"/>, if it can be found, otherwise empty string</returns>
        public static string GetValueFromSubkeyTree(RegistryHive hive, RegistryView view, string subkeyName,
            string subkeyStructureFilter, string desiredSubkeyName, string desiredValueName, IRegistryService registryService)
        {
            // Returns the first non-empty value found at
            // subkeyName\<child>\subkeyStructureFilter\desiredSubkeyName. Only children that have
            // subkeyStructureFilter as a direct subkey are considered.
            string subkey = string.Empty,
                value = string.Empty,
                retVal = string.Empty;

            var subkeys = registryService.GetSubkeyNamesOfTopLevelKey(hive, view, subkeyName);
            for (var i = 0; i < subkeys.Length; i++)
            {
                subkey = subkeys[i];
                try
                {
                    // Only match the first generation of sub-keys (note that a single subkey can be a blank string)
                    var subSubKeys = new HashSet<string>(registryService.GetSubkeyNamesOfTopLevelKey(hive, view,
                        subkeyName + @"\" + subkey));
                    if (!subSubKeys.Contains(subkeyStructureFilter))
                    {
                        continue;
                    }

                    var newValue = registryService.RetrieveSubKeyRegistryValue(hive, view,
                        subkeyName + @"\" + subkey + @"\" + subkeyStructureFilter + @"\" + desiredSubkeyName,
                        desiredValueName);

                    value = newValue ?? string.Empty;
                    if (!string.IsNullOrEmpty(value))
                    {
                        retVal = value;
                        break;
                    }
                }
                catch (Exception e)
                {
                    throw new ArgumentException("Error retrieving subkey value " + desiredValueName + " for "
                                                + desiredSubkeyName + " based on subkey structure, " + e.Message);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns desiredValueName from the first subkey whose filterName value matches
        /// filterValue, or an empty string. A missing filter value is compared as an empty string.
        /// </summary>
        public static string SearchSubkeysAndReturnValue(RegistryHive hive, RegistryView view, string subkeyName,
            string filterName, string filterValue, string desiredValueName, IRegistryService registryService, bool exactFilterMatch = true)
        {
            string subkey = string.Empty,
                filterTestValue = string.Empty,
                retVal = string.Empty;

            var subkeys = registryService.GetSubkeyNamesOfTopLevelKey(hive, view, subkeyName);

            for (var i = 0; i < subkeys.Length; i++)
            {
                subkey = subkeys[i];
                try
                {
                    var newFilterTestValue = registryService.RetrieveSubKeyRegistryValue(hive, view,
                                                 subkeyName + @"\" + subkey,
                                                 filterName) ?? string.Empty;
                    filterTestValue = newFilterTestValue;

                    if (MatchesFilter(filterValue, filterTestValue, exactFilterMatch))
                    {
                        retVal = registryService.RetrieveSubKeyRegistryValue(hive, view,
                            subkeyName + @"\" + subkey,
                            desiredValueName) ?? string.Empty;
                        break;
                    }
                }
                catch (Exception e)
                {
                    throw new ArgumentException("Error retrieving registry entry for program " + filterValue + ", " + e.Message);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns DisplayVersion from the first uninstall subkey whose DisplayName matches
        /// appVersionLabel, or an empty string if none matches. Subkey order decides which entry
        /// wins when several match. If the label contains the semantic-version placeholder,
        /// exactFilterMatch is ignored and a pattern match is used instead.
        /// </summary>
        public static string SearchSubkeysAndReturnVersion(RegistryView view, string subkeyName, string appVersionLabel,
            IRegistryService registryService, bool exactFilterMatch = true)
        {
            // A null label skips the placeholder path and falls through to MatchesFilter.
            var hasVersionPlaceholder = appVersionLabel != null &&
                                        appVersionLabel.Contains(Constants.SecurityAgents.SemanticVersionPlaceholder);

            var subkeys = registryService.GetSubkeyNamesOfTopLevelKey(
                RegistryHive.LocalMachine, view, subkeyName);

            var retVal = string.Empty;
            var subkey = string.Empty;
            var displayNameValue = string.Empty;
            for (var i = 0; i < subkeys.Length; i++)
            {
                subkey = subkeys[i];
                try
                {
                    var possibleDisplayNameValue = registryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine,
                                                       view, subkeyName + @"\" + subkey, DisplayName) ??
                                                   string.Empty;
                    displayNameValue = possibleDisplayNameValue;

                    var displayNameMatches = hasVersionPlaceholder
                        ? MatchesVersionPlaceholderLabel(appVersionLabel, displayNameValue)
                        : MatchesFilter(appVersionLabel, displayNameValue, exactFilterMatch);
                    if (displayNameMatches)
                    {
                        var appVersion = registryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine,
                                             view, subkeyName + @"\" + subkey,
                                             DisplayVersion) ?? string.Empty;

                        retVal = appVersion;
                        break;
                    }
                }
                catch (Exception e)
                {
                    throw new ArgumentException("Error retrieving registry entry for program " + appVersionLabel + ", "
                                                + e.Message);
                }
            }

            return retVal;
        }

        /// <summary>
        /// filterValue must not be null. A null filter reaches Contains or == against a non-null
        /// value, and Contains(null) throws, which callers turn into an ArgumentException.
        /// </summary>
        private static bool MatchesFilter(string filterValue, string subkeyValue, bool exactFilterMatch)
        {
            switch (filterValue)
            {
                // An empty filter matches any entry whose value is non-empty. That means the first
                // subkey with the filter value set wins.
                case "": // not set
                    return subkeyValue != "";
                default:
                    // A non-exact match is an ordinal, case-sensitive substring test.
                    return exactFilterMatch ? subkeyValue == filterValue : subkeyValue.Contains(filterValue);
            }
        }
        
        private static bool MatchesVersionPlaceholderLabel(string filterValue, string subkeyValue)
        {
            // An empty or missing display name never matches, even when the label is only the
            // placeholder.
            if (string.IsNullOrEmpty(subkeyValue))
            {
                return false;
            }
            // The literal parts between placeholders are regex-escaped, so dots and brackets in
            // the label match only themselves.
            var regexElements = filterValue.Split(
                new[] { Constants.SecurityAgents.SemanticVersionPlaceholder }, StringSplitOptions.None)
                .Select(Regex.Escape);
            // Each placeholder becomes a version of one to four dot-separated numbers. The whole
            // display name must match, from start to end. Example: a label "Agent {placeholder}"
            // matches "Agent 7.2.1" but not "Agent 7.2.1 beta" or "Agent 7.2.1.0.5".
            var versionPlaceholderRegex = "^" +
                        string.Join(@"\d+(\.\d+){0,3}", regexElements) +
                        "$";
            try
            {
                // The one-second timeout bounds matching time on long display names. A timeout
                // counts as no match.
                return Regex.IsMatch(subkeyValue, versionPlaceholderRegex, RegexOptions.None,
                    TimeSpan.FromSeconds(1));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// A policy value under Software\Policies overrides the user's own Control Panel value. The
        /// plain value is used only when the policy value is empty or missing.
        /// </summary>
        public static string GetControlPanelDesktopSetting(string settingName, IRegistryService registryService)
        {
            var value = registryService.RetrieveSubKeyRegistryValue(Registry.CurrentUser,
                $@"Software\Policies\Microsoft\Windows\Control Panel\Desktop", settingName);

            if (string.IsNullOrEmpty(value))
            {
                value = registryService.RetrieveSubKeyRegistryValue(Registry.CurrentUser,
                    $@"Control Panel\Desktop", settingName);
            }
            return value;
        }

        public static bool IsLightThemeEnabled(IRegistryService registryService)
        {
            var imagesVisible = registryService.RetrieveSubKeyRegistryValue(Registry.CurrentUser,
                $@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "SystemUsesLightTheme");
            // Any non-zero integer counts as light. A missing or non-numeric value counts as not
            // light.
            var parsed = int.TryParse(imagesVisible, out var value);

            return parsed && Convert.ToBoolean(value);
        }

        /// <summary>
        /// Determines if an icon for a component is supposed to be visible
        /// </summary>
        /// <param name="healthEntity">the entity to check for icon hidden status</param>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>true unless the icon is configured as hidden</returns>
        public static bool IsHealthEntityVisible(RemediationEntities.RemediationEntity healthEntity, IRegistryService registryService)
        {
            var property = RemediationEntities.EntityToString(healthEntity);
            // The entity stays visible unless "<entity>_hidden" is exactly "1".
            return registryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64,
                       MachineRegistryKey, $@"{property}_hidden") != "1";
        }

        /// <summary>
        /// Returns whether or not the administrator AND user has enabled verbose logging from the registry
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>true if verbose logging enabled, false if not</returns>
        public static bool GetVerboseLoggingEnabled(IRegistryService registryService)
        {
            // administrative verbose logging overrides user preference
            var isAdminSet = RetrieveAdminLoggingValue(registryService);
            // Any non-empty admin value decides the result, so an admin "0" forces verbose logging
            // off regardless of the user's setting.
            return !string.IsNullOrEmpty(isAdminSet)
                ? isAdminSet == "1"
                : registryService.RetrieveSubKeyRegistryValue(Registry.CurrentUser,
                      UserRegistryKey, "preferences_verbose_log") == "1";
        }

        /// <summary>
        /// Returns whether or not the administrator has enabled verbose logging from the registry
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>true if verbose logging enabled, false if not</returns>
        public static bool IsVerboseLoggingSetByAdmin(IRegistryService registryService)
        {
            return !string.IsNullOrEmpty(RetrieveAdminLoggingValue(registryService));
        }

        private static string RetrieveAdminLoggingValue(IRegistryService registryService)
        {
            return registryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64,
                MachineRegistryKey, "verbose_logging_enabled");
        }

        /// <summary>
        /// Sets the user preference of verbose logging
        /// </summary>
        /// <param name="enabled">true to enable verbose logging, false to disable</param>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        public static void SetVerboseLoggingEnabled(bool enabled, IRegistryService registryService)
        {
            registryService.SetRegistryValue(Registry.CurrentUser, UserRegistryKey,
                "preferences_verbose_log", enabled ? "1" : "0");
        }

        /// <summary>
        /// Gets if online windows updates checking is enabled through the registry
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>
        /// <c>true</c> if online windows updates checking is enabled; <c>false</c> if disabled
        /// </returns>
        public static bool GetOnlineWindowsUpdatesEnabled(IRegistryService registryService)
        {
            return registryService.RetrieveSubKeyRegistryValue(Registry.LocalMachine,
                   MachineRegistryKey, "online_windows_updates_checking") == "1";
        }

        /// <summary>
        /// Gets the path of the executable for a service
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <param name="serviceName">name of the service</param>
        /// <returns>path of executable</returns>
        public static string GetServiceExecutablePath(IRegistryService registryService, string serviceName)
        {
            // Throws if ImagePath is missing. Quotes are removed, but any arguments after the path
            // are kept.
            return registryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64,
                $@"SYSTEM\CurrentControlSet\Services\{serviceName}", "ImagePath").Replace("\"", "");
        }

        /// <summary>
        /// Gets whether or not the password check should be disabled from the health entry in the registry
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns> true if the feature is disabled, false otherwise</returns>
        public static bool IsPasswordCheckDisabled(IRegistryService registryService)
        {
            return registryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64,
                    MachineRegistryKey, "password_check_disabled") == "1";
        }

        /// <summary>
        /// Gets whether or not the administrator has disabled the checker for desktop sessions from running
        /// on this machine
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>true if the admin has ensured that the sessions check does not run; false otherwise</returns>
        public static bool GetDesktopSessionsDisabledByAdmin(IRegistryService registryService)
        {
            return registryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine,
                       RegistryView.Registry64, MachineRegistryKey,
                       "desktop_sessions_disabled")
                   == "1";
        }

        /// <summary>
        /// Gets whether or not the user has disabled the checker for desktop sessions from running on this
        /// machine
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>true if the user has ensured that the sessions check does not run; false otherwise</returns>
        public static bool GetDesktopSessionsDisabledByUser(IRegistryService registryService)
        {
            return registryService.RetrieveSubKeyRegistryValue(Registry.CurrentUser,
                       UserRegistryKey, "desktop_sessions_disabled") ==
                   "1";
        }

        /// <summary>
        /// Sets whether or not the user wants to disable their own desktop sessions
        /// </summary>
        /// <param name="disabled">true if the user wants to disable their own desktop sessions; false otherwise</param>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        public static void SetDesktopSessionsDisabledByUser(bool disabled, IRegistryService registryService)
        {
            registryService.SetRegistryValue(Registry.CurrentUser, UserRegistryKey,
                "desktop_sessions_disabled", disabled ? "1" : "0");
        }
        
        /// <summary>
        /// Writes "1" only when the value is missing or empty. An explicit "0" from the user is
        /// kept.
        /// </summary>
        public static void SetDesktopSessionsPreferenceVisibleIfUnset(IRegistryService registryService)
        {
            switch (registryService.RetrieveSubKeyRegistryValue(Registry.CurrentUser, UserRegistryKey, "desktop_sessions_preference_visible"))
            {
                case null:
                case "":
                    registryService.SetRegistryValue(Registry.CurrentUser, UserRegistryKey,
                        "desktop_sessions_preference_visible", "1");
                    break;
            }
        }

        public static bool GetDesktopSessionsPreferenceVisible(IRegistryService registryService)
        {
            return registryService.RetrieveSubKeyRegistryValue(Registry.CurrentUser, UserRegistryKey,
                       "desktop_sessions_preference_visible") ==
                   "1";
        }
        
        /// <summary>
        /// Returns whether or not verbose bluetooth logging is enabled in the machine registry
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>true if verbose bluetooth logging enabled, false if not</returns>
        public static bool GetVerboseBluetoothLoggingEnabled(IRegistryService registryService)
        {
            return registryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64,
                       MachineRegistryKey, "verbose_bluetooth_logging_enabled") ==
                   "1";
        }

        public static (RegistryHive hive, string subkey) SplitHiveFromKey(string key)
        {
            // Accepts only HKCU and HKLM, in short or long form and in any case. Example:
            // "HKLM\SOFTWARE\X" gives (LocalMachine, "SOFTWARE\X"). A key without a backslash
            // yields an empty subkey.
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            var maybeRoot = key.Split('\\');

            var root = maybeRoot[0].ToLowerInvariant();
            var subkey = string.Join("\\", maybeRoot.Skip(1));

            if (root == "hkcu" || root == "hkey_current_user")
            {
                return (RegistryHive.CurrentUser, subkey);
            }

            if (root == "hklm" || root == "hkey_local_machine")
            {
                return (RegistryHive.LocalMachine, subkey);
            }

            throw new ArgumentException("unsupported registry root key");
        }

        /// <summary>
        /// This is the inverse of SplitHiveFromKey for the two supported hives, always using the
        /// short form.
        /// </summary>
        public static string MergeHiveWithKey(RegistryHive hive, string key)
        {
            string hiveString;

            if (hive == RegistryHive.CurrentUser)
            {
                hiveString = "HKCU";
            }
            else if (hive == RegistryHive.LocalMachine)
            {
                hiveString = "HKLM";
            }
            else
            {
                throw new ArgumentException("unsupported registry root key");
            }

            return hiveString + @"\" + key;
        }

        public static Guid? GetEntraTenantId(IRegistryService registryService)
        {
            Guid? entraTenantId = null;
            try
            {
                var subkeys = registryService.GetSubkeyNamesOfTopLevelKey(RegistryHive.LocalMachine, RegistryView.Default,
                    @"SYSTEM\CurrentControlSet\Control\CloudDomainJoin\JoinInfo");

                // More than one join entry is reported, but only the first name returned is used,
                // so which tenant is chosen depends on enumeration order.
                if (subkeys.Length > 1) 
                    logger.WarnAndReport("Entra: found multiple join guids");
                var joinedGuid = subkeys.FirstOrDefault();

                if (joinedGuid == null)
                {
                    logger.Warn("Entra tenant ID not present in registry (no join info guids)");
                    return null;
                }

                var entraTenantIdString = registryService.RetrieveSubKeyRegistryValue(
                    RegistryHive.LocalMachine, RegistryView.Default,
                    @"SYSTEM\CurrentControlSet\Control\CloudDomainJoin\JoinInfo\" + joinedGuid, "TenantId");

                if (string.IsNullOrEmpty(entraTenantIdString))
                    return null;

                if(Guid.TryParse(entraTenantIdString, out var guid))
                    entraTenantId = guid;
                else
                    logger.Error("Found Entra tenant ID, but unable to parse to a GUID");
            }
            catch (ArgumentException)
            {
                logger.Debug("Entra tenant ID not present in registry");
            }
            catch (Exception exception)
            {
                logger.Error("Error getting Entra join info from registry", exception);
            }

            return entraTenantId;
        }

        /// <summary>
        /// Reads the allowed akeys custom policy from the registry.
        /// Null indicates that the setting has not been configured
        /// </summary>
        /// <param name="registryService">the registry service instance to use to retrieve the value</param>
        /// <returns>null if not configured or on error</returns>
        public static bool GetUpdatesExplicitlyDisabled(IRegistryService registryService)
        {
            // Only an administrator's explicit opt-out counts, not an updater turned off by an
            // update error.
            return IsRegistryValueSet(Constants.AutoUpdater.LocalMachineRegistryPath,
                Constants.AutoUpdater.DisabledByAdministratorRegistryValueName, "1", registryService);
        }

        public static string[] GetAllowedAKeys(IRegistryService registryService)
        {
            try
            {
                // Null means the policy is not configured, and reads that fail also return null.
                // Callers cannot tell the two apart.
                return registryService.GetValue<string[]>(
                    RegistryHive.LocalMachine, RegistryView.Registry64,
                    MachineRegistryKey, "allowed_akeys");
            }
            catch (ArgumentException)
            {
                logger.Debug("AllowedAKeys not present in registry");
                return null;
            }
            catch (Exception x)
            {
                logger.Error("Error reading AllowedAKeys from registry", x);
                return null;
            }
        }

        public static bool IsRegistryValueSet(string subkey, string valueName, string value,
            IRegistryService registryService)
        {
            try
            {
                // This is an ordinal, case-sensitive comparison against the 64-bit machine view. A
                // failed read returns false.
                return string.Equals(registryService.RetrieveSubKeyRegistryValue(
                    RegistryHive.LocalMachine, RegistryView.Registry64, subkey,
                    valueName), value, StringComparison.Ordinal);
            }
            catch (Exception x)
            {
                logger.Error($"Error reading {valueName} from {subkey}", x);
                return false;
            }
        }

        /// <summary>
        /// Reads a date value from the registry
        /// </summary>
        /// <returns>value of date, null on error</returns>
        public static DateTimeOffset? ReadDateFromRegistry(RegistryHive hive, RegistryView view, string subkey,
            string valueName, IRegistryService registryService)
        {
            try
            {
                var value = registryService.RetrieveSubKeyRegistryValue(hive, view, subkey, valueName);

                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }

                // The parse uses the invariant culture. Times without an offset are taken as UTC,
                // and the result is normalized to UTC.
                if (!DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AdjustToUniversal |
                        System.Globalization.DateTimeStyles.AssumeUniversal, out var result))
                {
                    return null;
                }

                return result;
            }
            catch (Exception x)
            {
                logger.Error($"Error reading date from {subkey}", x);
            }

            return null;
        }
    }
}
