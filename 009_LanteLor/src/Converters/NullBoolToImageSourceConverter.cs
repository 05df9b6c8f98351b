/*
 * Maps a nullable boolean binding value to one of two settable images, passing null through as
 * null; conversion runs one way only.
 */
using LanteLor;

namespace LanteLor.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;
    
    public class NullBoolToImageSourceConverter : IValueConverter
    {
        private ImageSource _trueImage;
        private ImageSource _falseImage;

        public ImageSource TrueImage
        {
            get
            {
                return _trueImage;
            }
            set
            {
                _trueImage = value;
            }
        }

        public ImageSource FalseImage
        {
            get
            {
                return _falseImage;
            }
            set
            {
                _falseImage = value;
            }
        }
        
        /// <summary>
        /// A null value gives null, so no image is shown. Any other value is cast to bool, so a
        /// non-bool value throws InvalidCastException. For example, true returns TrueImage and
        /// false returns FalseImage, either of which is null if never set.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            if ((bool)value)
                return TrueImage;
            return FalseImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
