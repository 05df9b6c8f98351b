/*
 * Declares a request for a generic toast with title, caption and responder, returning bool.
 */
namespace ObmeLia.Toast
{
  public interface IToastService
  {
    bool ToastGenericRequest(string groupId, string tagId, string title, string caption, IToastResponder responder);
  }
}
