using System;
using System.Windows;
using System.Windows.Controls;
using LanteLor.State;

namespace LanteLor.Components
{
    /// <summary>
    /// Interface logic for error banner button pane. Exposes button interaction to the error banner component
    /// </summary>
    public partial class ErrorBannerButtonPane : UserControl
    {
        private readonly Action _primaryButtonClick;
        private readonly Action _secondaryButtonClick;

        public Visibility PrimaryButtonVisibility { get; private set; }

        public string PrimaryButtonText { get; private set; }

        public Visibility SecondaryButtonVisibility { get; private set; }

        public string SecondaryButtonText { get; private set; }

        public ErrorBannerButtonPane(ErrorBannerButtonInteractionItem state)
        {
            PrimaryButtonVisibility = string.IsNullOrWhiteSpace(state?.PrimaryButtonText) ? Visibility.Collapsed : Visibility.Visible;
            PrimaryButtonText = state?.PrimaryButtonText ?? string.Empty;
            _primaryButtonClick = state?.PrimaryButtonClick;

            SecondaryButtonVisibility = string.IsNullOrWhiteSpace(state?.SecondaryButtonText) ? Visibility.Collapsed : Visibility.Visible;
            SecondaryButtonText = state?.SecondaryButtonText ?? string.Empty;
            _secondaryButtonClick = state?.SecondaryButtonClick;

            this.InitializeComponent();
        }

        /// <summary>
        /// Executes the delegate that is provided by the action to add to the button. Does not perform any action if no additional delegate is provided
        /// </summary>
        /// <param name="sender">sender of the click event</param>
        /// <param name="e">routed event</param>
        private void PrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            if (_primaryButtonClick != null)
            {
                _primaryButtonClick();
            }
        }

        /// <summary>
        /// Executes the delegate that is provided by the action to add to the button. Does not perform any action if no additional delegate is provided
        /// </summary>
        /// <param name="sender">sender of the click event</param>
        /// <param name="e">routed event</param>
        private void SecondaryButton_Click(object sender, RoutedEventArgs e)
        {
            if (_secondaryButtonClick != null)
            {
                _secondaryButtonClick();
            }
        }
    }
}
