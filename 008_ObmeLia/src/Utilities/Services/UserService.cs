using ObmeLia.Exceptions;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services;

public class UserService : IUserService
{
    private readonly ILocalDataService localDataService;

    public UserService(ILocalDataService? localDataService = null)
    {
        this.localDataService = localDataService ?? new LocalDataService();
    }

    /// <summary>
    /// Get the salt for the given user. If the salt is not found, a new salt is generated and stored.
    /// </summary>
    /// <param name="userName">OS user name</param>
    /// <returns></returns>
    public string GetAndStoreSalt(string userName)
    {
        if (string.IsNullOrEmpty(userName))
        {
            throw new ArgumentException("Missing browser process owner");
        }

        string salt;
        try
        {
            salt = localDataService.GetSalt(userName);
            // validate the salt is in GUID format
            var result = new Guid(Convert.FromBase64String(salt));
        }
        catch (Exception)
        {
            salt = GenerateNewSalt();
            localDataService.SaveSalt(userName, salt);
        }

        return salt;
    }

    private string GenerateNewSalt()
    {
        return Convert.ToBase64String(Guid.NewGuid().ToByteArray());
    }
}
