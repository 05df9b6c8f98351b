/*
 * Asynchronously reports the availability of Windows user consent verification as a
 * UserConsentVerifierAvailability value.
 */
using System.Security.Principal;
using System.Threading.Tasks;
using Windows.Security.Credentials.UI;

namespace ObmeLia.Utilities
{
    public interface IUserConsentVerifierWrapper
    {
        Task<UserConsentVerifierAvailability> CheckAvailabilityAsync();
    }
}
