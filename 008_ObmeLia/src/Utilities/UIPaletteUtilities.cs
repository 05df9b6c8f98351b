namespace ObmeLia.Utilities
{
    public static class UIPaletteUtilities
    {
        /// <summary>
        /// The page the developers' UI palette last opened.
        /// </summary>
        private static string uiPalettePage;

        public static void SetUIPalettePage(string page)
        {
            uiPalettePage = page;
        }
    }
}
