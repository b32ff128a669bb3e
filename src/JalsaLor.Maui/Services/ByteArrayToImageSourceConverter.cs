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
                var stream = new MemoryStream(imageBytes);
                imageSource = ImageSource.FromStream(() => stream);
            }
            return imageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
