namespace LanteLor.Pages.DesktopAuthenticator.Enums
{
    /// <summary>
    /// Setup-required modes cover both enrollment and MFA; the remediation modes come from a
    /// Windows Hello remediation command (from disk or elsewhere).
    /// </summary>
    public enum ConfirmWindowsHelloMode
    {
        Enrollment,
        Mfa,
        EnrollmentSetupRequired,
        MfaSetupRequired,
        DiskRemediation,
        Remediation
    }
}
