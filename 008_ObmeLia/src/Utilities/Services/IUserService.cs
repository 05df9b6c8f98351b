/*
 * Part of the user service contract, covering a per-user salt.
 */
using System.Security;

namespace ObmeLia.Utilities.Services
{
    public partial interface IUserService
    {
        string GetAndStoreSalt(string userName);
    }
}
