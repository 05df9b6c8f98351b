using System;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using Microsoft.Toolkit.Uwp.Notifications;
using Windows.UI.Notifications;

namespace ObmeLia.Toast
{
    /// <summary>
    /// Wraps toast creation and display so that a failure is reported as false instead of an
    /// exception.
    /// </summary>
    public class ToastService : IToastService
    {
        private static readonly ILog logger = LogManager.GetLogger<ToastService>();
        private readonly IToastNotificationWrapper ToastNotificationWrapper;
        private readonly IProcessService ProcessService;

        public ToastService(IToastNotificationWrapper toastNotificationWrapper, IProcessService processService)
        {
            ToastNotificationWrapper = toastNotificationWrapper;
            ProcessService = processService;
        }

        /// <summary>
        /// Creates and fires a toast containing a header message, a small message, and a user defined button to dismiss.
        /// This method assuming the title and caption values are already formatted to be displayed on multiple lines if the text is large.
        /// </summary>
        /// <param name="groupId">The toast group</param>
        /// <param name="tagId">The toast id</param>
        /// <param name="title">The title of the toast notification, which should be larger than the message to display above</param>
        /// <param name="caption">The toast message to be displayed in smaller text below the title</param>
        /// <param name="responder">[Optional] The responder object the handles actions related to toast notification</param>
        public bool ToastGenericRequest(string groupId, string tagId, string title, string caption,
            IToastResponder responder = null)
        {
            var success = true;

            try
            {
                // Title and caption are written to the debug log as plain text.
                logger.Debug("Creating toast message with the following information: Header = " + title +
                             ", Message = " + caption);

                // The service's wrapper is passed in, so the toast is shown through the same
                // notifier used elsewhere.
                var toast = new DeviceHealthToast(title, caption, ToastNotificationWrapper);

                //show the data
                toast.FireToast(groupId, tagId, responder);
            }
            catch (Exception e)
            {
                // Failures in building the XML or showing the toast end up here; the caller only
                // gets false, while the exception detail goes to the log.
                logger.Error("Toast notification could not be created.", e);
                success = false;
            }

            return success;
        }
    }
}
