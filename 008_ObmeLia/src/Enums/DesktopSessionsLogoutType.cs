/*
 * Logout causes; values start at 1, so a default 0 names none.
 */
namespace ObmeLia.Enums
{
    public enum DesktopSessionsLogoutType
    {
        ElveMexExited = 1,
        OSLogout = 2
    }
}
