/*
 * Win32 error code meaning the calling process has no package identity.
 */
namespace ObmeLia.Utilities
{
    public static class AppModelErrors
    {
        public const int APPMODEL_ERROR_NO_PACKAGE = 15700;
    }
}
