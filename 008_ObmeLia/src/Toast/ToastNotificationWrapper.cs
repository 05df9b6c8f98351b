/*
 * Shows an already built toast by creating a new Windows toast notifier under a fixed application
 * id on each call.
 */
using Windows.UI.Notifications;

namespace ObmeLia.Toast
{
    public class ToastNotificationWrapper : IToastNotificationWrapper
    {
        public void FireToastNotifier(ToastNotification toast) =>
            //show the toast
            ToastNotificationManager.CreateToastNotifier("Valnovan Desktop").Show(toast);
    }
}
