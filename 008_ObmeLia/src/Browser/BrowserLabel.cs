/*
 * Maps a process name to a browser label by case-insensitive substring match, returning Unknown
 * for null, empty or unmatched names.
 */
namespace ObmeLia.Browser
{
    public class BrowserLabel
    {
        private BrowserLabel(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        /// <summary>
        /// Each of these properties builds a new instance on every read and the class does not
        /// override equality, so compare labels by Value, not by reference.
        /// </summary>
        public static BrowserLabel Chrome => new BrowserLabel("chrome_linux");
        public static BrowserLabel EdgeChromium => new BrowserLabel("edge_chromium_linux");
        public static BrowserLabel Firefox => new BrowserLabel("firefox_linux");
        public static BrowserLabel Opera => new BrowserLabel("opera_linux");
        public static BrowserLabel Unknown => new BrowserLabel("unknown_browser");

        public static BrowserLabel FromProcessName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return Unknown;
            }

            var processNameLower = name.ToLower();
            if (processNameLower == null)
            {
                return Unknown;
            }

            // Checks run in this order and the first hit wins; for example "Google-Chrome" becomes
            // "google-chrome" and returns Chrome.
            if (processNameLower.Contains("chrome"))
            {
                return Chrome;
            }
            if (processNameLower.Contains("firefox"))
            {
                return Firefox;
            }
            if (processNameLower.Contains("opera"))
            {
                return Opera;
            }

            if (processNameLower.Contains("msedge"))
            {
                return EdgeChromium;
            }

            return Unknown;
        }
    }
}
