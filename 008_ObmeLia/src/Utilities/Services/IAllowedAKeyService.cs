/*
 * Checks an akey against an allow list, alone or per route and method.
 */
namespace ObmeLia.Utilities.Services
{
    public interface IAllowedAKeyService
    {
        void ValidateAKeyInAllowList(string akey);
        void ValidateRequest(string routePath, string method, string akey);
    }
}
