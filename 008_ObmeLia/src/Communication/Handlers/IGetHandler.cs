/*
 * Contract for route handlers that serve GET requests by writing their result into the given
 * response.
 */
using System.Threading.Tasks;
using ObmeLia.Extensions;

namespace ObmeLia.Communication.Handlers
{
    public interface IGetHandler : IHandler
    {
        Task Get(IHttpListenerRequest request, IHttpListenerResponse response);
    }
}
