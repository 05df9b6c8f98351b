/*
 * Maps a browser's process name, such as "msedge", to the installed-program name expected for that
 * browser and says whether that name must match exactly. The two nested constant classes supply
 * both sides of the table, and CallingProcessToInstallationName pairs them for lookup by process
 * name.
 */
namespace ObmeLia.Configuration
{
    /// <summary>
    /// Relates a 'CallingProcess' to a specified 'InstallationName'
    /// </summary>
    public class BrowserCollectionMapping
    {
        public string InstallationName { get; }
        public bool IsExactNameMatch { get; }

        public BrowserCollectionMapping(string installationName, bool isExactNameMatch)
        {
            InstallationName = installationName;
            IsExactNameMatch = isExactNameMatch;
        }

        public static class BrowserInstallationName
        {
            public const string CHROME = "Google Chrome";
            public const string FIREFOX = "Mozilla Firefox";
            public const string EDGE = "Microsoft Edge";
            public const string INTERNET_EXPLORER = "Internet Explorer";
        }

        public static class BrowserCallingProcess
        {
            public const string CHROME = "chrome";
            public const string FIREFOX = "firefox";
            public const string EDGE = "msedge";
            public const string INTERNET_EXPLORER = "iexplore";
        }

        /// <summary>
        /// Built with the default string comparer, so keys are case-sensitive: "msedge" finds the
        /// Edge entry but "MSEdge" finds nothing. Firefox is the one entry whose installation name
        /// need not match exactly.
        /// </summary>
        public static Dictionary<string, BrowserCollectionMapping> CallingProcessToInstallationName = new Dictionary<string, BrowserCollectionMapping>
        {
            // 'CallingProcess'  'InstallationName'     'IsExactNameMatch'
            { BrowserCallingProcess.FIREFOX,              new(BrowserInstallationName.FIREFOX,              false) },
            { BrowserCallingProcess.EDGE,                 new(BrowserInstallationName.EDGE,                 true)  },
            { BrowserCallingProcess.INTERNET_EXPLORER,    new(BrowserInstallationName.INTERNET_EXPLORER,    true)  },
        };
    }
}
