using Microsoft.Toolkit.Uwp.Notifications;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace ObmeLia.Toast
{
    /// <summary>
    /// Builds the toast payload once with a title line and a smaller message line; actions may be
    /// attached later, up to the point the toast is fired.
    /// </summary>
    public class DeviceHealthToast : IDeviceHealthToast
    {
        /// <summary>
        /// Public and mutable, so callers may change the content before firing; each FireToast call
        /// reads whatever it holds at that moment.
        /// </summary>
        public ToastContent ToastContent;

        private readonly IToastNotificationWrapper toastNotificationWrapper;

        public DeviceHealthToast(string header, string message, IToastNotificationWrapper notificationWrapper)
        {
            var toastVisual = new ToastVisual()
            {
                BindingGeneric = new ToastBindingGeneric()
                {
                    Children =
                    {
                        new AdaptiveText()
                        {
                            // The first text element is shown as the title and the second in
                            // smaller text below it, so this order sets which line is larger.
                            Text = header
                        },
                        new AdaptiveText()
                        {
                            Text = message
                        }
                    }
                },
            };

            ToastContent = new ToastContent()
            {
                Visual = toastVisual
            };

            toastNotificationWrapper = notificationWrapper;
        }

        /// <summary>
        /// Toast notification actions can be added or changed after initial construction. Calling this function will update
        /// the actions used when the toast notification is fired.
        /// </summary>
        public void SetActions(ToastActionsCustom actions) => ToastContent.Actions = actions;

        /// <summary>
        /// Once a toast notification has been constructed, it must be fired to view it on the endpoint. This is done via the toast
        /// notification wrapper.
        /// </summary>
        public ToastNotification FireToast(string groupId, string tagId, IToastResponder toastResponder)
        {
            // Create the XML document from toast content string
            var doc = new XmlDocument();
            // The content is serialized at fire time, so actions set after construction are
            // included.
            doc.LoadXml(ToastContent.GetContent());

            var toast = new ToastNotification(doc)
            {
                Group = groupId,
                Tag = tagId
            };

            // With no responder, clicks, dismissals and failures are not handled here.
            if (toastResponder != null)
            {
                // Register the response handlers
                toast.Activated += (s, args) => toastResponder.ToastActivated(s, args as ToastActivatedEventArgs);
                toast.Dismissed += (s, args) => toastResponder.ToastDismissed(s, args);
                toast.Failed += (s, args) => toastResponder.ToastFailed(s, args);
            }

            // Handlers are attached before showing so that no event raised by the shown toast is
            // missed.
            toastNotificationWrapper.FireToastNotifier(toast);
            return toast;
        }
    }
}
