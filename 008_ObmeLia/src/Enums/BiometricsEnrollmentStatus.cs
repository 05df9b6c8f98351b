/*
 * Lists biometric enrollment states; each Description attribute holds the value's snake_case text
 * form.
 */
using System.ComponentModel;

namespace ObmeLia.Enums
{
    public enum BiometricsEnrollmentStatus
    {
        [Description("enrolled")]
        Enrolled,

        [Description("not_enrolled")]
        NotEnrolled,

        [Description("unsupported")]
        Unsupported
    }
}
