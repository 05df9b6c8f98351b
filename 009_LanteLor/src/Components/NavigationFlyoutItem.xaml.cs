/*
 * A user control for one navigation flyout entry. It exposes an icon string and content of any
 * type as dependency properties, so XAML can bind or style both, and child content written in XAML
 * sets Text. A click handled inside the control is raised again as the control's own Click event.
 */
namespace LanteLor.Components
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    [ContentProperty("Text")]
    public partial class NavigationFlyoutItem : UserControl
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(string), typeof(NavigationFlyoutItem), new PropertyMetadata(null));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(object), typeof(NavigationFlyoutItem), new PropertyMetadata(null));

        public event RoutedEventHandler Click;

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public object Text
        {
            get => GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public NavigationFlyoutItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raises Click with this control as the sender and the same event args. If nothing has
        /// subscribed, nothing happens.
        /// </summary>
        void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Click?.Invoke(this, e);
        }
    }
}
