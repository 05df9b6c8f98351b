/*
 * Shows the most recent error, or failing that the most recent warning, held in the store's error
 * banner state. The constructor subscribes to the store, and each state that gets through is
 * reduced to one item. That item drives five bound properties and an interaction pane. The private
 * setters raise no notification, so every change goes through SetAndRenderProperty, which assigns
 * the value and then raises PropertyChanged. The subscription is disposed when the control
 * unloads.
 */
using LanteLor.Models;
using LanteLor.State;
using ObmeLia.Utilities.Services;
using Redux;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanteLor.Components
{
    public partial class ErrorBanner : UserControl, INotifyPropertyChanged
    {
        private readonly IProcessService _processService;
        /// <summary>
        /// Kept so the Unloaded handler can end the store subscription.
        /// </summary>
        private readonly IDisposable _storeSubscription;

        public event PropertyChangedEventHandler PropertyChanged;

        private Visibility _bannerVisibility;
        public Visibility BannerVisibility
        {
            get => _bannerVisibility;
            private set => _bannerVisibility = value;
        }

        private Visibility _headerVisibility;
        public Visibility HeaderVisibility
        {
            get => _headerVisibility;
            private set => _headerVisibility = value;
        }

        private string _headerText;
        public string HeaderText
        {
            get => _headerText;
            private set => _headerText = value;
        }

        private string _contentText;
        public string ContentText
        {
            get => _contentText;
            private set => _contentText = value;
        }

        private string _imageKey;
        public string ImageKey
        {
            get => _imageKey;
            private set => _imageKey = value;
        }

        public ErrorBanner(IStore<AppState> store, IProcessService processService)
        {
            _processService = processService;
            InitializeComponent();

            // The key holds only WarningItems and ErrorItems, so changes to other parts of
            // AppState do not re-render the banner; the anonymous type compares each member with
            // that member's own Equals.
            _storeSubscription = store
                .DistinctUntilChanged(state => new { state.ErrorBannerState.WarningItems, state.ErrorBannerState.ErrorItems })
                .Subscribe(BannerStateSubscription);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _storeSubscription?.Dispose();
        }

        /// <summary>
        /// The assignment runs before the event so bindings that read the property on notification
        /// see the new value.
        /// </summary>
        private void SetAndRenderProperty(Action setProperty, string propertyName)
        {
            setProperty();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void BannerStateSubscription(AppState state)
        {
            // A null collection is treated like an empty one; both leave the item null.
            ErrorBannerItem lastWarningItem = null;
            if (state.ErrorBannerState.WarningItems != null)
            {
                lastWarningItem = state.ErrorBannerState.WarningItems.LastOrDefault();
            }

            ErrorBannerItem lastErrorItem = null;
            if (state.ErrorBannerState.ErrorItems != null)
            {
                lastErrorItem = state.ErrorBannerState.ErrorItems.LastOrDefault();
            }

            // Errors outrank warnings: with one error and three warnings queued, the last error is
            // shown and the warnings wait until the error list empties.
            if (lastErrorItem != null)
            {
                UpdateBannerState(lastErrorItem);
            }
            else if (lastWarningItem != null)
            {
                UpdateBannerState(lastWarningItem);
            }
            else
            {
                // Passing null collapses the banner and header, blanks both texts, clears the
                // image key and removes the pane.
                UpdateBannerState(null);
            }
        }

        private void UpdateBannerState(ErrorBannerItem item)
        {
            SetAndRenderProperty(() => BannerVisibility = item != null ? Visibility.Visible : Visibility.Collapsed, nameof(BannerVisibility));
            // Only a null title hides the header; an empty title leaves it visible with empty
            // text.
            SetAndRenderProperty(() => HeaderVisibility = item?.Title != null ? Visibility.Visible : Visibility.Collapsed, nameof(HeaderVisibility));
            SetAndRenderProperty(() => HeaderText = item?.Title ?? string.Empty, nameof(HeaderText));
            SetAndRenderProperty(() => ContentText = item?.Body ?? string.Empty, nameof(ContentText));
            SetAndRenderProperty(() => ImageKey = SeverityToImageKey(item?.Severity), nameof(ImageKey));

            // A new pane is built on every update, and its visibility follows whether one was
            // created.
            interactionPane.Content = GetInteractionPane(item);
            interactionPane.Visibility = interactionPane.Content != null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Maps a missing severity, or any value other than Warning or Error, to null.
        /// </summary>
        private string SeverityToImageKey(BannerSeverity? severity)
        {
            if (!severity.HasValue)
            {
                return null;
            }

            if (severity == BannerSeverity.Warning)
            {
                return "warning";
            }
            else if (severity == BannerSeverity.Error)
            {
                return "error";
            }

            return null;
        }

        private UserControl GetInteractionPane(ErrorBannerItem item)
        {
            // Button items get a button pane and hyperlink items get a pane that is given the
            // process service; any other item, or null, gets no pane.
            if (item is ErrorBannerButtonInteractionItem buttonInteractionItem)
            {
                return new ErrorBannerButtonPane(buttonInteractionItem);
            }
            else if (item is ErrorBannerHyperlinkInteractionItem hyperlinkInteractionItem)
            {
                return new ErrorBannerHyperlinkPane(_processService, hyperlinkInteractionItem);
            }

            return null;
        }
    }
}
