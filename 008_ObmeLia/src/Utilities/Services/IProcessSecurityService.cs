/*
 * Adds a process security rule and persists it, in one call.
 */
namespace ObmeLia.Utilities.Services;

public interface IProcessSecurityService
{
    void AddAndPersistRule();
}
