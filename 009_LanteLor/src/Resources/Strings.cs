namespace LanteLor.Resources
{
    /// <summary>
    /// Log and error texts of the desktop authenticator flows (not shown as page text).
    /// </summary>
    public static class Strings
    {
        public const string GenericEnrollmentError = "The authenticator enrollment could not be completed.";

        /// <summary>
        /// {0} is the Windows Hello status that ended the enrollment.
        /// </summary>
        public const string EnrollCancelFromToast = "The authenticator enrollment was stopped by Windows Hello: {0}";

        public const string UserInactive = "No user activity on the authenticator page; the request timed out.";
    }
}
