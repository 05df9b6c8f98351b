/*
 * Covers only the request data callers read: both endpoint ports and the headers.
 */
using System.Collections.Specialized;
namespace ObmeLia.Utilities
{
  public interface IHttpListenerRequestWrapper
  {
    int GetRemoteEndpointPort();
    int GetLocalEndpointPort();
    NameValueCollection GetHttpListenerRequestHeaders();
  }
}
