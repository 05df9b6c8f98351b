/*
 * Password check outcome; FallThrough is 0 and so the default value.
 */
namespace ObmeLia.Enums
{
    public enum PasswordResult
    {
        FallThrough,
        Set,
        NotSet
    }
}
