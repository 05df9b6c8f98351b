using System.Text.RegularExpressions;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Patterns shared by parsers. Group 1 holds the value where a pattern reads one.
    /// </summary>
    public static class Regexes
    {
        /// <summary>
        /// Lines of `dsregcmd /status` output, such as "TenantId : 00000000-0000-...".
        /// </summary>
        public static class Entra
        {
            public static readonly Regex TenantId = new Regex(@"^\s*TenantId\s*:\s*([0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})", RegexOptions.Multiline);
            public static readonly Regex DeviceId = new Regex(@"^\s*DeviceId\s*:\s*([0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})", RegexOptions.Multiline);
        }

        public static class HelloStatus
        {
            /// <summary>
            /// The "DeviceEligible : YES" line of `dsregcmd /status`.
            /// </summary>
            public static readonly Regex DeviceEligible = new Regex(@"^\s*DeviceEligible\s*:\s*(\w+)", RegexOptions.Multiline);
        }

        public static class AiAgents
        {
            /// <summary>
            /// A dotted version in a path, such as "1.2.3" in "app-1.2.3".
            /// </summary>
            public static readonly Regex VersionPath = new Regex(@"\d+(\.\d+){1,3}");
        }
    }
}
