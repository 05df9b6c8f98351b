/*
 * Part of a configuration contract: nullable getters for launch at login, logging, hidden status
 * rows, the app updater and desktop sessions, plus storage of session logout hostnames and SSO
 * user emails, and the limit on persisted TPM keys.
 */
using ObmeLia.DesktopSessions;

namespace ObmeLia.Utilities.Services
{
    public partial interface IConfigurationService
    {
        bool? GetLaunchAtLogin();
        bool? GetVerboseLoggingEnabled();
        bool? IsEncryptionRowHidden();
        bool? IsFirewallRowHidden();
        bool? IsUpdatesRowHidden();
        bool? IsPasswordRowHidden();
        bool? IsAppUpdaterEnabled();
        bool? IsAppUpdaterRemoved();
        bool? IsDesktopSessionsDisabled();
        void SetDesktopSessionsPreferenceVisibleIfUnset();
        void SetSessionLogoutHostname(SessionLogoutData sessionLogoutData);
        /// <summary>
        /// Lookup and DeleteSessionLogoutHostname address the same entry by the akey and ukey pair.
        /// </summary>
        string GetSessionLogoutHostname(string akey, string ukey);
        void DeleteSessionLogoutHostname(string akey, string ukey);
        string[] GetSubkeyNamesOfSessionLogoutKeys(string registryPath);
        int GetMaxPersistedTpmKeys();
        SsoEmailData GetSsoUserEmail(string akey);
        void SetSsoUserEmail(SsoEmailData ssoEmailData);
        bool? GetVerboseBluetoothLoggingEnabled();
    }
}
