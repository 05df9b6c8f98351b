/*
 * A WPF user control that displays an icon next to a piece of content, exposing the image, the
 * content (any object) and a maximum text width as dependency properties so its XAML can bind to
 * them. Each CLR property only reads or writes its dependency property through GetValue/SetValue.
 * The constructor gives the width a large default before the XAML loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LanteLor.Components
{
    public partial class MfaRequestDataItem : UserControl
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(DrawingImage), typeof(MfaRequestDataItem), new PropertyMetadata());

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(object), typeof(MfaRequestDataItem), new PropertyMetadata());

        /// <summary>
        /// Registered without a default, so the value would otherwise be 0 for a double.
        /// </summary>
        public static readonly DependencyProperty MaxTextWidthProperty = DependencyProperty.Register(
            nameof(MaxTextWidth), typeof(double), typeof(MfaRequestDataItem), new PropertyMetadata());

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

        public double MaxTextWidth
        {
            get => (double)GetValue(MaxTextWidthProperty);
            set => SetValue(MaxTextWidthProperty, value);
        }

        public MfaRequestDataItem()
        {
            // Setting double.MaxValue leaves the width effectively unbounded until a caller
            // assigns a smaller limit.
            MaxTextWidth = double.MaxValue;
            InitializeComponent();
        }
    }
}
