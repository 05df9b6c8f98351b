namespace LanteLor.Resources
{
    /// <summary>
    /// Names of the layout images that ship in the app's Resources folder.
    /// </summary>
    public static class LayoutResourceKeys
    {
        public const string RootFolderPath = "pack://application:,,,/Resources/";
        public const string PngExtension = ".png";

        public const string MfaRequestWelcome_Approved = "MfaRequestWelcome_Approved";
        public const string MfaRequestWelcome_Denied = "MfaRequestWelcome_Denied";
    }
}
