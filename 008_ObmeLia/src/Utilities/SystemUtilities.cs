namespace ObmeLia.Utilities
{
    public static class SystemUtilities
    {
        /// <summary>
        /// The 64-bit System32 folder. A 32-bit process on 64-bit Windows is redirected from
        /// System32 to SysWOW64, so it reaches the real one through Sysnative.
        /// </summary>
        public static string GetSystem32Path()
        {
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative");
            }

            return Environment.SystemDirectory;
        }
    }
}
