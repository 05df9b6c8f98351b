/*
 * Defines error banner items that carry a hyperlink. An abstract base adds link text and target to
 * ErrorBannerItem, and a concrete communication-error item fills in title, body, error severity
 * and link from localized resources.
 */
using LanteLor.Models;
using LanteLor.Resources;
using System;

namespace LanteLor.State
{
    public class CommunicationErrorBannerItem : ErrorBannerHyperlinkInteractionItem
    {
        public CommunicationErrorBannerItem()
        {
            Title = LocalizationResources.ErrorBanner_CommunicationError_Header;
            Body = LocalizationResources.ErrorBanner_CommunicationError_Body;
            Severity = BannerSeverity.Error;
            LinkText = LocalizationResources.ErrorBanner_CommunicationError_Link_Text;
            // new Uri throws a UriFormatException if the configured help link is not a valid
            // absolute URI.
            LinkUri = new Uri(Apps.Client.CommunicationErrorHelpLink);
        }
    }

    public abstract class ErrorBannerHyperlinkInteractionItem : ErrorBannerItem
    {
        public string LinkText { get; protected set; }
        public Uri LinkUri { get; protected set; }

        protected ErrorBannerHyperlinkInteractionItem()
        {
        }
    }
}
