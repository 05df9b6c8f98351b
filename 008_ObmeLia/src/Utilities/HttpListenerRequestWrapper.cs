/*
 * Wraps an HttpListenerRequest behind IHttpListenerRequestWrapper, exposing only the remote and
 * local ports and the request headers, so code taking the interface can be handed another
 * implementation.
 */
using System.Net;
namespace ObmeLia.Utilities
{
  public class HttpListenerRequestWrapper : IHttpListenerRequestWrapper
  {
    private HttpListenerRequest httpListenerRequest;
    public HttpListenerRequestWrapper(HttpListenerRequest httpListenerRequest)
    {
      this.httpListenerRequest = httpListenerRequest;
    }
    public int GetRemoteEndpointPort()
    {
      // This is the client's port, not the one the listener is bound to.
      return httpListenerRequest.RemoteEndPoint.Port;
    }
    public int GetLocalEndpointPort()
    {
      return httpListenerRequest.LocalEndPoint.Port;
    }
    public System.Collections.Specialized.NameValueCollection GetHttpListenerRequestHeaders()
    {
      return httpListenerRequest.Headers;
    }
  }
}
