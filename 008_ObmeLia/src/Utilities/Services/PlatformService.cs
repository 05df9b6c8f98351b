/*
 * Reports the Linux distribution id and version by querying PlatformDetection.GetDistroInfo afresh
 * on each property access.
 */
namespace ObmeLia.Utilities.Services
{
    public class PlatformService : IPlatformService
    {
        public string DistroName => PlatformDetection.GetDistroInfo().Id;

        public string DistroVersion
        {
            get
            {
                var distroInfo = PlatformDetection.GetDistroInfo();
                // A non-empty string version id wins; otherwise the version id is converted with
                // ToString.
                if (!string.IsNullOrEmpty(distroInfo.StringVersionId))
                {
                    return distroInfo.StringVersionId;
                }
                return distroInfo.VersionId.ToString();
            }
        }
    }
}
