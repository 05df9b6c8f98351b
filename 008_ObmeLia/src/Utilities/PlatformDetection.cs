namespace ObmeLia.Utilities
{
    /// <summary>
    /// Facts about the Linux platform the agent runs on, read from /etc/os-release.
    /// </summary>
    public static class PlatformDetection
    {
        private const string OsReleasePath = "/etc/os-release";

        private static readonly string[] RedHatFamilyIds = { "fedora", "rhel", "centos" };

        public class DistroInfo
        {
            public string Id { get; set; } = string.Empty;
            public string IdLike { get; set; } = string.Empty;
            public string StringVersionId { get; set; } = string.Empty;
            public Version VersionId { get; set; } = new Version(0, 0);
        }

        /// <summary>
        /// On Linux this means running as root.
        /// </summary>
        public static bool IsSuperUser => Environment.IsPrivilegedProcess;

        public static bool IsNotFedoraOrRedHatFamily
        {
            get
            {
                var distro = GetDistroInfo();
                // ID_LIKE is a space-separated list. Adding ID makes both the distro itself and
                // the distros it derives from count. Matching is exact and case-sensitive. A
                // missing os-release gives no ids, so the result is true.
                var ids = distro.IdLike.Split(' ', StringSplitOptions.RemoveEmptyEntries).Append(distro.Id);
                return !ids.Any(id => RedHatFamilyIds.Contains(id));
            }
        }

        public static DistroInfo GetDistroInfo()
        {
            var info = new DistroInfo();
            // Without the file, Id and IdLike stay empty and VersionId stays 0.0.
            if (!File.Exists(OsReleasePath))
            {
                return info;
            }

            foreach (var line in File.ReadAllLines(OsReleasePath))
            {
                var separator = line.IndexOf('=');
                // Lines with no '=' or a leading '=' are skipped. Keys are not trimmed, so "ID =x"
                // matches no case.
                if (separator <= 0)
                {
                    continue;
                }

                // Only double quotes are stripped: ID="rhel" gives rhel, while single-quoted
                // values keep their quotes.
                var value = line.Substring(separator + 1).Trim().Trim('"');
                switch (line.Substring(0, separator))
                {
                    case "ID":
                        info.Id = value;
                        break;
                    case "ID_LIKE":
                        info.IdLike = value;
                        break;
                    case "VERSION_ID":
                        info.StringVersionId = value;
                        // Version.TryParse needs at least two parts. "9" becomes "9.0" and parses
                        // as 9.0, while "22.04" parses as is. An unparsable value keeps the
                        // earlier version. A repeated key overwrites the earlier one.
                        info.VersionId = Version.TryParse(value.Contains('.') ? value : value + ".0", out var version) ? version : info.VersionId;
                        break;
                }
            }

            return info;
        }
    }
}
