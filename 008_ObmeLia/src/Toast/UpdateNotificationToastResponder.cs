/*
 * Responds to toast notification events through the process service passed to its constructor.
 * Activating the toast opens a fixed web page, while dismissal and failure do nothing.
 */
using Windows.UI.Notifications;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Toast
{
    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/windows/apps/xaml/mt228342.aspx
    /// </summary>
    public class UpdateNotificationToastResponder : IToastResponder
    {
        /// <summary>
        /// Because this field is static, each new responder replaces the service that every
        /// instance uses, so the most recently constructed one wins.
        /// </summary>
        private static IProcessService ProcessService;

        public UpdateNotificationToastResponder(IProcessService processService)
        {
            ProcessService = processService;
        }

        public void ToastActivated(ToastNotification sender, ToastActivatedEventArgs args)
        {
            ProcessService.OpenWebpageUsingUrl("https://docs.example/device-health-notes#windows-public-beta-releases");
        }

        public void ToastDismissed(ToastNotification sender, ToastDismissedEventArgs args)
        {
        }

        public void ToastFailed(ToastNotification sender, ToastFailedEventArgs args)
        {
        }
    }
}
