/*
 * Contract for route handlers that serve POST requests by writing their result into the given
 * response.
 */
using System.Threading.Tasks;
using ObmeLia.Extensions;

namespace ObmeLia.Communication.Handlers
{
    public interface IPostHandler : IHandler
    {
        Task Post(IHttpListenerRequest request, IHttpListenerResponse response);
    }
}
