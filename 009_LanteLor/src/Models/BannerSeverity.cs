/*
 * Two banner severity levels, Warning and Error, with Warning first.
 */
namespace LanteLor.Models
{
    public enum BannerSeverity
    {
        Warning,
        Error
    }
}
