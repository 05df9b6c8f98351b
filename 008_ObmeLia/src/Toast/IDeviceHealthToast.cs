/*
 * Declares raising a toast by group and tag, with a responder for its events.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using Windows.UI.Notifications;

namespace ObmeLia.Toast
{
  public interface IDeviceHealthToast
  {
    ToastNotification FireToast(string groupId, string tagId, IToastResponder toastResponder);
    void SetActions(ToastActionsCustom actions);
  }
}
