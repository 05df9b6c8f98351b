/*
 * Gets the current identity, or builds one from a native user token.
 */
namespace ObmeLia.Utilities
{
    public interface IWindowsIdentityFactory
    {
        IWindowsIdentity GetCurrent();

        IWindowsIdentity FromUserToken(nint userToken);
    }
}
