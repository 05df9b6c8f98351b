/*
 * A single asynchronous call that checks endpoint health availability and stores the outcome.
 */
using System.Threading.Tasks;

namespace LanteLor.Utilities.Services
{
    public interface IEndpointHealthAvailabilityService
    {
        Task CheckAndStoreAvailability();
    }
}
