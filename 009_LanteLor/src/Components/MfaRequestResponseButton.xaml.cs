/*
 * A WPF user control for a clickable response button with an icon, content text and icon opacity
 * held as bindable dependency properties. Clicks reach Button_Click, which raises this control's
 * own Click event so consumers subscribe to the control rather than to its inner parts. The
 * constructor sets the opacity to fully visible before the XAML loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LanteLor.Components
{
    public partial class MfaRequestResponseButton : UserControl
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(DrawingImage), typeof(MfaRequestResponseButton), new PropertyMetadata());

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(object), typeof(MfaRequestResponseButton), new PropertyMetadata());

        /// <summary>
        /// Registered without a default, so a double would start at 0; the constructor sets it to
        /// 1.
        /// </summary>
        public static readonly DependencyProperty IconOpacityProperty = DependencyProperty.Register(
            nameof(IconOpacity), typeof(double), typeof(MfaRequestResponseButton), new PropertyMetadata());

        /// <summary>
        /// A plain CLR event, not a routed event, so handlers must attach to this control directly.
        /// </summary>
        public event RoutedEventHandler Click;

        public DrawingImage Icon
        {
            get => (DrawingImage)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public object Text
        {
            get => GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public double IconOpacity
        {
            get => (double)GetValue(IconOpacityProperty);
            set => SetValue(IconOpacityProperty, value);
        }

        public MfaRequestResponseButton()
        {
            // Without this the icon would start fully transparent.
            IconOpacity = 1;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Re-raises with this control as sender and the original event args; the
            // null-conditional call does nothing when no handler is attached.
            Click?.Invoke(this, e);
        }
    }
}
