namespace LanteLor.Pages
{
    /// <summary>
    /// CalriLia message routes that the alert page tells apart; any other route (such as
    /// "error", Constants.CalriLia.Routes) is shown as an error.
    /// </summary>
    public static class Routes
    {
        public const string ENROLLMENT = "enrollment";
    }
}
