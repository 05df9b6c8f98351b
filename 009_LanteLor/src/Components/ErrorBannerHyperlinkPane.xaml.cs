using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanteLor.State;
using ObmeLia.Utilities.Services;

namespace LanteLor.Components
{
    /// <summary>
    /// Interface logic for error banner hyperlink pane. Exposes hyperlink interaction to the error banner component
    /// </summary>
    public partial class ErrorBannerHyperlinkPane : UserControl
    {
        private readonly Uri _linkUri;
        private readonly IProcessService _processService;

        public string LinkText { get; private set; }

        public ErrorBannerHyperlinkPane(IProcessService processService, ErrorBannerHyperlinkInteractionItem state)
        {
            _processService = processService;

            _linkUri = state.LinkUri;
            LinkText = state.LinkText;

            this.InitializeComponent();
        }

        /// <summary>
        /// Handles when hyperlink is clicked
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">event arguments causing the trigger</param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            this.OpenHyperlinkUri();

            e.Handled = true;
        }

        /// <summary>
        /// Handles when Space is pressed on the hyperlink (Enter already raises Click), attempts to open link
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">event arguments causing the trigger</param>
        private void Hyperlink_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                this.OpenHyperlinkUri();

                e.Handled = true;
            }
        }

        /// <summary>
        ///  Uses process service to open hyperlink uri in the default browser
        /// </summary>
        private void OpenHyperlinkUri()
        {
            _processService.OpenWebpageUsingUrl(this._linkUri.AbsoluteUri);
        }
    }
}
