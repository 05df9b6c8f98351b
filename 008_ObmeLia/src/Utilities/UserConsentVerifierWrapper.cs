using System.Threading.Tasks;
using Windows.Security.Credentials.UI;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Only reports whether Windows Hello verification can be used. It never prompts the user.
    /// </summary>
    public class UserConsentVerifierWrapper : IUserConsentVerifierWrapper
    {
        public async Task<UserConsentVerifierAvailability> CheckAvailabilityAsync()
        {
            return await UserConsentVerifier.CheckAvailabilityAsync();
        }
    }
}
