/*
 * Turns a string into a Visibility by collapsing null or empty strings and showing the others,
 * with an Invert switch that swaps the two results; conversion runs one way only.
 */
using LanteLor;

namespace LanteLor.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    
    public class StringNullToVisibilityConverter : IValueConverter
    {
        private bool _invert;
        public bool Invert
        {
            get
            {
                return _invert;
            }
            set
            {
                _invert = value;
            }
        }
    
        public StringNullToVisibilityConverter()
        {
            Invert = false;
        }
    
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value becomes null through the as cast and so counts as empty: an int 5
            // gives Collapsed unless Invert is set.
            bool isNull = string.IsNullOrEmpty(value as string);
            if (Invert)
                isNull = !isNull;
            // With Invert true, "abc" gives Collapsed and "" gives Visible.
            return isNull ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
