/*
 * Declares a single member that receives a ready toast notification to fire, abstracting the
 * notifier call.
 */
using Windows.UI.Notifications;

// See https://docs.microsoft.com/en-us/windows/uwp/design/shell/tiles-and-notifications/send-local-toast?tabs=uwp
namespace ObmeLia.Toast
{
  public interface IToastNotificationWrapper
  {
    void FireToastNotifier(ToastNotification toast);
  }
}
