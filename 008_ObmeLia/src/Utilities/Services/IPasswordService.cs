/*
 * Password-set check; an overload also reports whether a real-time check ran.
 */
namespace ObmeLia.Utilities.Services
{
    public interface IPasswordService
    {
        bool IsPasswordSet();
        bool IsPasswordSet(out bool usedRealTimeCheck);
    }
}
