/*
 * Turns a byte array bound from a view model into an image source, giving a null image for null
 * input; converting back to bytes is not supported.
 */
using System.Globalization;

namespace JalsaLor.Maui.Services
{
    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource imageSource = null;
            if (value != null)
            {
                var imageBytes = (byte[])value;
                // Each stream request gets a fresh MemoryStream over the same bytes.
                imageSource = ImageSource.FromStream(() => new MemoryStream(imageBytes));
            }
            return imageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
