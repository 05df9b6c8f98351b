/*
 * Declares one callback per toast outcome (activation, dismissal or failure), each given the toast
 * as sender and the matching event arguments.
 */
using Windows.UI.Notifications;

// See https://docs.microsoft.com/en-us/windows/uwp/design/shell/tiles-and-notifications/send-local-toast?tabs=uwp
namespace ObmeLia.Toast
{
  public interface IToastResponder
  {
    void ToastActivated(ToastNotification sender, ToastActivatedEventArgs args);
    void ToastDismissed(ToastNotification sender, ToastDismissedEventArgs args);
    void ToastFailed(ToastNotification sender, ToastFailedEventArgs args);
  }
}
