// Stand-in for MAUI Controls (not served here): image sources and value converters; nothing is drawn.
using System.Globalization;

namespace Microsoft.Maui.Controls
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class ImageSource
    {
        public Func<Stream> Stream { get; private set; }

        public static ImageSource FromStream(Func<Stream> stream) => new ImageSource { Stream = stream };
    }
}
