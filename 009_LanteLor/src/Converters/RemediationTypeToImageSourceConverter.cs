/*
 * Picks a resource key from a boolean value and resolves it through a key-to-resource converter,
 * which is created lazily on the first conversion unless one was assigned beforehand;
 * back-conversion is not supported.
 */
using LanteLor;

namespace LanteLor.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class RemediationTypeToImageSourceConverter : IValueConverter
    {
        private IValueConverter _keyToResourceConverter;
        
        public IValueConverter KeyToResourceConverter
        {
            get
            {
                return _keyToResourceConverter;
            }
            set
            {
                _keyToResourceConverter = value;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A converter assigned before the first call is kept; otherwise a default
            // KeyToResourceConverter is created once and reused on later calls.
            KeyToResourceConverter = KeyToResourceConverter ?? new KeyToResourceConverter();
            string resourceKey;
            // The value is unboxed to bool without a null check, so a null or non-bool binding
            // value throws here.
            if ((bool)value)
                resourceKey = Apps.Client.b("", 16, "BYJHFE05Q294MFJSP799EP2H1D3B50NRGSB78HB6VH0NUZ10ZXM87QS7L1628K");
            else
                resourceKey = Apps.Client.b("", 16, "BYJHFE05Q294MFJSP799EP2H1D3B50NRGSB78HB6VH0NUZ10ZXM87QS7L1628K");
            // Only the key is forwarded; target type, parameter and culture are passed as null.
            return KeyToResourceConverter.Convert(resourceKey, null, null, null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
