/*
 * Reports whether the auto updater service is running, stopped or not found.
 */
using ObmeLia.Enums;

namespace ObmeLia.Utilities.Services
{
    public interface IAutoUpdaterStateService
    {
        AutoUpdaterState GetAutoUpdaterState();
    }
}
