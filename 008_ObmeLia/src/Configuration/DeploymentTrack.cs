/*
 * Names four deployment tracks as lower-case strings; Current always returns the release track.
 */
namespace ObmeLia.Configuration
{
    public static class DeploymentTrack
    {
        public const string Debug = "debug";
        public const string Beta = "beta";
        public const string Alpha = "alpha";
        public const string Release = "release";

        public static string Current() => Release;
    }

}
