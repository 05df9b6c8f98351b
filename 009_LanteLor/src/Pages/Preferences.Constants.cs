namespace LanteLor.Pages
{
    public partial class Preferences
    {
        /// <summary>
        /// The page's links, the names of the properties it re-renders, and the parts of the
        /// elevated command that switches automatic updates.
        /// </summary>
        private static class Constants
        {
            public const string UpdateDownloadUri = "https://dl.svc-vendor.example/";
            public const string ReleaseNotesUri = ObmeLia.Configuration.Constants.ReleaseNotesUrl;
            public const string ValnovanPrivacyPolicyUri = ObmeLia.Configuration.Constants.PrivacyPolicyUrl;
            public const string ValnovanDataPolicyUri = ObmeLia.Configuration.Constants.DataPolicyUrl;

            public const string MethodLogDescription = "Failed to set up the preferences page";
            /// <summary>
            /// Starts with a space because it is appended after the sender's text.
            /// </summary>
            public const string LogHyperlinkNotCallingWithInvalidClass = " sent a hyperlink key event but is not a hyperlink";
            /// <summary>
            /// Ends with ": " so the failure detail can be appended directly.
            /// </summary>
            public const string AutoUpdateReenableErrorMessage = "Failed to switch automatic updates: ";

            /// <summary>
            /// nameof keeps these equal to the property names through renames. Property-change
            /// notifications only reach bindings when the string matches the property exactly.
            /// </summary>
            public const string AppVersionPropertyName = nameof(AppVersion);
            public const string LaunchAtLoginIsCheckedPropertyName = nameof(LaunchAtLoginIsChecked);
            public const string VerboseLoggingIsCheckedPropertyName = nameof(VerboseLoggingIsChecked);
            public const string DesktopSessionsEnabledPropertyName = nameof(DesktopSessionsIsChecked);
            public const string ErrorReportingIsCheckedPropertyName = nameof(ErrorReportingIsChecked);
            public const string AutoUpdateIsCheckedPropertyName = nameof(AutoUpdateIsChecked);
            public const string AutoUpdateDescriptionPropertyName = nameof(AutoUpdateDescription);
            public const string AutoUpdateOptionVisiblePropertyName = nameof(AutoUpdateOptionVisible);
            public const string DisplayAppUpToDateMessagePropertyName = nameof(DisplayAppUpToDateMessage);
            public const string DisplayAppUpdateDownloadUriPropertyName = nameof(DisplayAppUpdateDownloadUri);

            // Who switched automatic updates off, recorded when the user toggles them.
            public const string DisabledBy = "DisabledBy";
            public const string UserStartVersion = "UserStartVersion";
            public const string DisabledByUser = "user";
            public const string NotApplicable = "not_applicable";

            public const string AutoUpdatesServiceName = ObmeLia.Configuration.Constants.AutoUpdater.ServiceName;
            /// <summary>
            /// The elevated command runs through cmd.exe. "/c " precedes the command line, and "
            /// &amp;&amp; " joins two commands so the second runs only if the first exits with
            /// zero.
            /// </summary>
            public const string AutoUpdatesHelperName = "cmd.exe";
            public const string SetRegistryValueSwitch = "/c ";
            public const string EnableDisableSwitch = " && ";
        }
    }
}
