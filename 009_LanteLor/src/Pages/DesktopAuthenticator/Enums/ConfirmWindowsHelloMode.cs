namespace LanteLor.Pages.DesktopAuthenticator.Enums
{
    /// <summary>
    /// Setup-required modes cover both enrollment and MFA, giving four combinations in all.
    /// </summary>
    public enum ConfirmWindowsHelloMode
    {
        Enrollment,
        Mfa,
        EnrollmentSetupRequired,
        MfaSetupRequired
    }
}
