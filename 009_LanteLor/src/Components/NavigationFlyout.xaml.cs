/*
 * A WPF control that slides a navigation menu in from the left over an overlay and slides it back
 * out. Show reads the Redux store: it dispatches an update that shows the CalriLia item only when
 * a CalriLia status exists, then copies the store's flyout items into the bound collection.
 * Sliding needs the menu's measured width, so when that width is still zero, AnimateIn is deferred
 * to the first SizeChanged with a positive width. Hide plays the reverse slide and collapses the
 * control only when it finishes, and item clicks are forwarded as MenuItems values.
 */
using LanteLor.Models;
using LanteLor.State;
using LanteLor.State.Actions;
using Redux;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LanteLor.Components
{
    /// <summary>
    /// Interaction logic for NavigationFlyout.xaml
    /// </summary>
    public partial class NavigationFlyout : UserControl
    {
        ObservableCollection<FlyoutItem> flyoutItems;
        public ObservableCollection<FlyoutItem> FlyoutItems {
            get { return flyoutItems; }
            private set { flyoutItems = value; }
        }

        public static readonly DependencyProperty FrameProperty = DependencyProperty.Register("Frame", typeof(Frame), typeof(NavigationFlyout));

        public Frame Frame
        {
            get { return (Frame)GetValue(FrameProperty); }
            set { SetValue(FrameProperty, value); }
        }

        public enum MenuItems
        {
            Home,
            CalriLia,
            Preferences,
            UIPalette,
            LocalePalette,
            Quit
        }

        public event Action<MenuItems> MenuItemClicked;
        public event Action MenuClosed;

        public bool IsOpen
        {
            // Only Collapsed counts as closed, so a Hidden control still reports open.
            get { return Visibility != Visibility.Collapsed; }
        }

        public NavigationFlyout()
        {
            FlyoutItems = new ObservableCollection<FlyoutItem>();
            InitializeComponent();
        }

        public void Show(IStore<AppState> store)
        {
            // An already visible flyout returns here, so repeated calls neither dispatch again nor
            // restart the slide.
            switch (Visibility)
            {
                case Visibility.Visible:
                    return;
                default:
                    var isConnected = store.GetState().CalriLiaStatus != null;
                    // The update is dispatched before RefreshMenuItems, so the copied items are
                    // read after it.
                    store.Dispatch(new MenuItemUpdateAction(MenuItems.CalriLia, new FlyoutItemUpdate(visible: isConnected)));
                    Visibility = Visibility.Visible;
                    RefreshMenuItems(store);
                    break;
            }

            // Looks like we have to wait until the menu content is loaded before we can animate it
            if (menuContent.ActualWidth <= 0)
            {
                // The handler detaches itself only after it animates, so each deferral starts at
                // most one slide-in.
                menuContent.SizeChanged += MenuContent_SizeChanged;
                return;
            }

            AnimateIn();
        }

        private void RefreshMenuItems(IStore<AppState> store)
        {
            // The existing instance is cleared and refilled, so bindings to FlyoutItems keep
            // working.
            FlyoutItems.Clear();
            foreach (var item in store.GetState().MenuState.FlyoutItems) FlyoutItems.Add(item);
        }
        private void MenuContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // If the flyout was hidden before it got a width, nothing animates and the handler
            // stays attached.
            if (e.NewSize.Width > 0 && Visibility == Visibility.Visible)
            {
                AnimateIn();
                menuContent.SizeChanged -= MenuContent_SizeChanged;
            }
        }

        public void Hide()
        {
            if (!IsOpen) return;

            AnimateOut();
        }

        private void AnimateIn()
        {
            var overlayOpacityAnimation = this.FindResource("overlayOpacityAnimation") as DoubleAnimation;
            Storyboard.SetTarget(overlayOpacityAnimation, overlayButton);

            var slideInAnimation = this.FindResource("slideInAnimation") as DoubleAnimation;
            // A 250-pixel menu starts at -250, fully off-screen to the left, and ends at 0.
            slideInAnimation.From = -1 * menuContent.ActualWidth;
            slideInAnimation.To = 0;
            Storyboard.SetTarget(slideInAnimation, menuContent);

            var story = new Storyboard
            {
                Children = { overlayOpacityAnimation, slideInAnimation}
            };
            story.Begin();
        }

        private void AnimateOut()
        {
            var overlayOpacityAnimation = this.FindResource("overlayOpacityAnimation") as DoubleAnimation;
            Storyboard.SetTarget(overlayOpacityAnimation, overlayButton);

            var slideInAnimation = this.FindResource("slideInAnimation") as DoubleAnimation;
            // The slide starts from the current offset, so hiding in the middle of a slide-in
            // carries on from where the menu is.
            slideInAnimation.From = menuContent.RenderTransform.Value.OffsetX;
            slideInAnimation.To = -1 * menuContent.ActualWidth;
            Storyboard.SetTarget(slideInAnimation, menuContent);
            
            var story = new Storyboard
            {
                Children = { overlayOpacityAnimation, slideInAnimation}
            };
            // IsOpen stays true until this runs, so a Hide during the slide-out starts another
            // one.
            story.Completed += (s, e) => {
                this.Visibility = Visibility.Collapsed;
                MenuClosed?.Invoke();
            };

            story.Begin();
        }

        private void FlyoutOverlay_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Click(object sender, RoutedEventArgs e)
        {
            // Tag must hold a MenuItems value, and a sender of any other type gives null, which
            // makes the unboxing cast throw.
            var menuItem = (MenuItems)((sender as NavigationFlyoutItem)?.Tag);
            MenuItemClicked?.Invoke(menuItem);
        }
    }
}
