// Stand-in for MAUI Xaml (not served here): markup extensions' text, "{Name positional, Key=Value, Key={Nested ...}}".
using System.Text;

namespace Microsoft.Maui.Controls.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    /// <summary>
    /// Carries only the message, with the position written inside its text; MAUI's
    /// XamlParseException also offers an XmlInfo property giving the XAML line and column.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    // One parsed "{...}": values are strings or nested Markup
    sealed class Markup
    {
        public string Name { get; private set; }

        public List<object> Positional { get; } = new List<object>();

        /// <summary>
        /// Keys match ignoring case here, so "path=" and "Path=" fill the same entry; MAUI's XAML
        /// matches property names case-sensitively.
        /// </summary>
        public Dictionary<string, object> Named { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public static bool IsMarkup(string text) => text.StartsWith("{", StringComparison.Ordinal) && !text.StartsWith("{}", StringComparison.Ordinal);

        public static Markup Parse(string text)
        {
            int i = 0;
            return Parse(text, ref i);
        }

        // A named argument, else (for a main argument such as Binding's Path) the positional one
        public object Argument(string name, int position = -1) =>
            Named.TryGetValue(name, out var value) ? value : position >= 0 && Positional.Count > position ? Positional[position] : null;

        static Markup Parse(string text, ref int i)
        {
            Expect(text, ref i, '{');
            var markup = new Markup();
            SkipSpace(text, ref i);
            int start = i;
            while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '}' && text[i] != ',')
            {
                i++;
            }
            markup.Name = text.Substring(start, i - start);
            SkipSpace(text, ref i);
            while (i < text.Length && text[i] != '}')
            {
                if (text[i] == ',')
                {
                    i++;
                }
                SkipSpace(text, ref i);
                if (i < text.Length && text[i] == '{')
                {
                    markup.Positional.Add(Parse(text, ref i));
                }
                else
                {
                    object token = Value(text, ref i, true, out bool isKey);
                    if (isKey)
                    {
                        i++;
                        SkipSpace(text, ref i);
                        object value = i < text.Length && text[i] == '{' ? Parse(text, ref i) : Value(text, ref i, false, out _);
                        markup.Named[((string)token).Trim()] = value;
                    }
                    else
                    {
                        markup.Positional.Add(token);
                    }
                }
                SkipSpace(text, ref i);
            }
            Expect(text, ref i, '}');
            return markup;
        }

        // Text up to a top-level ',' or '}' (or '=' for a key); quotes keep their text, '\' escapes a character
        static object Value(string text, ref int i, bool mayBeKey, out bool isKey)
        {
            isKey = false;
            var value = new StringBuilder();
            bool quoted = false;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    value.Append(text[i + 1]);
                    i += 2;
                    continue;
                }
                if (c == '\'' || c == '"')
                {
                    char quote = c;
                    quoted = true;
                    i++;
                    while (i < text.Length && text[i] != quote)
                    {
                        if (text[i] == '\\' && i + 1 < text.Length)
                        {
                            i++;
                        }
                        value.Append(text[i]);
                        i++;
                    }
                    i++;
                    continue;
                }
                if (c == ',' || c == '}')
                {
                    break;
                }
                if (c == '=' && mayBeKey)
                {
                    isKey = true;
                    break;
                }
                value.Append(c);
                i++;
            }
            return quoted ? value.ToString() : value.ToString().Trim();
        }

        static void SkipSpace(string text, ref int i)
        {
            while (i < text.Length && char.IsWhiteSpace(text[i]))
            {
                i++;
            }
        }

        static void Expect(string text, ref int i, char c)
        {
            if (i >= text.Length || text[i] != c)
            {
                throw new XamlParseException($"'{c}' expected at {i} in \"{text}\"");
            }
            i++;
        }
    }
}
