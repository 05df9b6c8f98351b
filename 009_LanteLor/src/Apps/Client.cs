using ObmeLia.Configuration;

namespace LanteLor.Apps
{
    /// <summary>
    /// Texts and names the app reads in one place.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// The app's strings that are kept encoded. Nothing here decodes them: the encoded
        /// argument comes back unchanged.
        /// </summary>
        public static string b(string encoded = "", int index = 0, string key = null) => encoded;

        /// <summary>
        /// Help page linked from the communication error banner.
        /// </summary>
        public static string CommunicationErrorHelpLink => "https://help.vendor.example/";

        /// <summary>
        /// Pipe on which the trusted-peer message broker takes this app's connection.
        /// </summary>
        public static string RPCEndpointPipeName => Constants.TrustedPeerMessaging.HealthAppListenerNamedPipe;

        public static string GetTitle() => Constants.AppName;

        /// <summary>
        /// The WinRT type whose presence shows that the OS can run the error-reporting opt-out
        /// (the focus session check that decides whether the page may be shown).
        /// </summary>
        public static string GetOperatingSystemErrorReporting() => "Windows.UI.Shell.FocusSessionManager";

        public static string GetThisAppCannotBeDisplayedInFocusMode() => "Focus sessions are not available on this OS; the error reporting opt-out page is not shown.";

        public static string GetOperatingSystemFocusSessionsNotSupported() => "Focus sessions are not supported on this OS.";

        public static string GetOperatingSystemIssueWithFocusSessions() => "Could not read the focus session state.";
    }
}
