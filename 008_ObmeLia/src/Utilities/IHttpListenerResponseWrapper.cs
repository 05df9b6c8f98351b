/*
 * Covers only response headers, for writing and reading them back.
 */
using System.Collections.Specialized;
namespace ObmeLia.Utilities
{
  public interface IHttpListenerResponseWrapper
  {
    void AddHttpListenerResponseHeader(string key, string value);
    NameValueCollection GetHttpListenerResponseHeaders();
  }
}
