/*
 * Asynchronously returns the current encryption status as an EncryptionStatus value.
 */
using System.Threading.Tasks;
using ObmeLia.Health;

namespace ObmeLia.Utilities.Services
{
    public interface IEncryptionStateService
    {
        Task<EncryptionStatus> GetEncryptionStatus();
    }
}
