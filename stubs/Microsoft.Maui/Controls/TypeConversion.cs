// Stand-in for MAUI Controls (not served here): the value conversions of bindings and of XAML attribute text.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    static class TypeConversion
    {
        public static bool TryConvert(object value, Type type, out object result)
        {
            try
            {
                result = Convert(value, type);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException || e is NotSupportedException)
            {
                result = null;
                return false;
            }
        }

        public static object Convert(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(object) || type.IsInstanceOfType(value))
            {
                return value;
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target == typeof(string))
            {
                return value is IFormattable formattable ? formattable.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
            }
            if (value is string text)
            {
                if (text.Length == 0 && Nullable.GetUnderlyingType(type) != null)
                {
                    return null;
                }
                return FromString(text, target);
            }
            var implicitOperator = FindImplicit(target, value.GetType());
            if (implicitOperator != null)
            {
                return implicitOperator.Invoke(null, new[] { value });
            }
            if (target.IsEnum)
            {
                return Enum.ToObject(target, value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                return System.Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
            }
            if (value is DateTime dateTime && target == typeof(TimeSpan))
            {
                return dateTime.TimeOfDay;
            }
            throw new InvalidCastException($"cannot convert {value.GetType().Name} to {type.Name}");
        }

        static MethodInfo FindImplicit(Type target, Type from)
        {
            foreach (var type in new[] { target, from })
            {
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (method.Name == "op_Implicit" && method.ReturnType == target)
                    {
                        var parameters = method.GetParameters();
                        if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(from))
                        {
                            return method;
                        }
                    }
                }
            }
            return null;
        }

        // XAML attribute text (and strings bound to non-string properties) to a value of the type
        public static object FromString(string text, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            var invariant = CultureInfo.InvariantCulture;
            text = text.Trim();
            if (target == typeof(string) || target == typeof(object))
            {
                return text;
            }
            if (target.IsEnum)
            {
                return Enum.Parse(target, text.Replace('|', ','), true);
            }
            if (target == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (target == typeof(double))
            {
                return double.Parse(text, NumberStyles.Float, invariant);
            }
            if (target == typeof(Color))
            {
                return ParseColor(text);
            }
            if (target == typeof(Brush))
            {
                // Only Transparent and plain colours are read here. MAUI's brush converter also
                // turns linear-gradient(...) and radial-gradient(...) text into gradient brushes,
                // and this stub does not read such text as a gradient.
                return text.Equals("Transparent", StringComparison.OrdinalIgnoreCase) ? Brush.Transparent : new SolidColorBrush(ParseColor(text));
            }
            if (target == typeof(Thickness))
            {
                var n = Numbers(text);
                return n.Length switch
                {
                    1 => new Thickness(n[0]),
                    2 => new Thickness(n[0], n[1]),
                    4 => new Thickness(n[0], n[1], n[2], n[3]),
                    _ => throw new FormatException($"Thickness '{text}'")
                };
            }
            if (target == typeof(GridLength))
            {
                return ParseGridLength(text);
            }
            if (target == typeof(RowDefinitionCollection))
            {
                return new RowDefinitionCollection(text.Split(',').Select(t => new RowDefinition(ParseGridLength(t))).ToArray());
            }
            if (target == typeof(ColumnDefinitionCollection))
            {
                return new ColumnDefinitionCollection(text.Split(',').Select(t => new ColumnDefinition(ParseGridLength(t))).ToArray());
            }
            if (target == typeof(LayoutOptions))
            {
                // Only a bare field name such as Center is found here. MAUI's converter also
                // accepts the prefixed form LayoutOptions.Center, which this lookup rejects with a
                // FormatException.
                return typeof(LayoutOptions).GetField(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null)
                    ?? throw new FormatException($"LayoutOptions '{text}'");
            }
            if (target == typeof(Keyboard))
            {
                // As with LayoutOptions, only the bare name such as Numeric is found here. MAUI's
                // keyboard converter also accepts Keyboard.Numeric, which this lookup rejects.
                return typeof(Keyboard).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null)
                    ?? throw new FormatException($"Keyboard '{text}'");
            }
            if (typeof(ImageSource).IsAssignableFrom(target))
            {
                // In this stub, every text becomes a file source. MAUI's image source converter
                // turns an absolute URI that is not a file URI into a UriImageSource, and only
                // other text into a file source.
                return ImageSource.FromFile(text);
            }
            if (target == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, invariant);
            }
            if (target == typeof(DateTime))
            {
                return DateTime.Parse(text, invariant);
            }
            if (target == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (target == typeof(Type))
            {
                return Type.GetType(text, true);
            }
            if (typeof(IConvertible).IsAssignableFrom(target))
            {
                return System.Convert.ChangeType(text, target, invariant);
            }
            var implicitOperator = FindImplicit(target, typeof(string));
            if (implicitOperator != null)
            {
                return implicitOperator.Invoke(null, new object[] { text });
            }
            var converter = TypeDescriptor.GetConverter(target);
            if (converter.CanConvertFrom(typeof(string)))
            {
                return converter.ConvertFromInvariantString(text);
            }
            throw new FormatException($"cannot read '{text}' as {type.Name}");
        }

        static double[] Numbers(string text) =>
            text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(t => double.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();

        public static Color ParseColor(string text)
        {
            var named = typeof(Colors).GetField(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named != null)
            {
                return (Color)named.GetValue(null);
            }
            return Color.Parse(text) ?? throw new FormatException($"Color '{text}'");
        }

        public static GridLength ParseGridLength(string text)
        {
            text = text.Trim();
            if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase))
            {
                return GridLength.Auto;
            }
            if (text.EndsWith("*", StringComparison.Ordinal))
            {
                string factor = text.TrimEnd('*');
                return new GridLength(factor.Length == 0 ? 1 : double.Parse(factor, CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
        }
    }
}
