/*
 * Wraps an HttpListenerResponse behind IHttpListenerResponseWrapper, letting callers add response
 * headers and read the header collection back.
 */
using System.Net;
namespace ObmeLia.Utilities
{
  public class HttpListenerResponseWrapper : IHttpListenerResponseWrapper
  {
    private HttpListenerResponse httpListenerResponse;
    public HttpListenerResponseWrapper(HttpListenerResponse httpListenerResponse)
    {
      this.httpListenerResponse = httpListenerResponse;
    }
    public void AddHttpListenerResponseHeader(string key, string value)
    {
      // Adding a name that already exists appends the value instead of replacing it.
      httpListenerResponse.Headers.Add(key, value);
    }
    public System.Collections.Specialized.NameValueCollection GetHttpListenerResponseHeaders()
    {
      return httpListenerResponse.Headers;
    }
  }
}
