/*
 * Asynchronously performs a logout for the given DesktopSessionsLogoutType cause.
 */
using ObmeLia.Enums;
using System.Threading.Tasks;

namespace ObmeLia.Utilities.Services;

public interface ISessionLogoutActionService
{
    Task Logout(DesktopSessionsLogoutType logoutType);
}
