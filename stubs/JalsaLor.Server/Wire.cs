// Stand-in for the JalsaLor back-end (not part of the app): the value and field rules of
// BaseModel's protocol (which properties travel, how values are written and read back).
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text;
using JalsaLor.Models;

namespace JalsaLor.Server
{
    public static class Wire
    {
        public const string Null = "∅";

        private const string DateFormat = "M/d/yyyy h:mm:ss tt";

        private static readonly ConcurrentDictionary<Type, List<PropertyInfo>> _fields = new ConcurrentDictionary<Type, List<PropertyInfo>>();

        private static readonly Type[] _plainTypes =
        {
            typeof(string), typeof(bool), typeof(int), typeof(short), typeof(byte), typeof(long),
            typeof(decimal), typeof(DateTime), typeof(byte[])
        };

        public static string Prefix(Type type)
        {
            return ((BaseModel)Activator.CreateInstance(type, "")).TablePrefix;
        }

        /// <summary>Properties that travel: table prefix, public setter, plain type (no enums).</summary>
        public static List<PropertyInfo> Fields(Type type)
        {
            return _fields.GetOrAdd(type, t =>
            {
                string prefix = Prefix(t);
                return t.GetProperties()
                    .Where(p => p.Name.StartsWith(prefix) && p.SetMethod != null && p.SetMethod.IsPublic
                        && _plainTypes.Contains(Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType))
                    .ToList();
            });
        }

        public static List<PropertyInfo> OutFields(Type type)
        {
            return Fields(type).Where(p => !IsWriteOnly(p)).ToList();
        }

        public static List<PropertyInfo> Keys(Type type)
        {
            return Fields(type).Where(p => Attribute.IsDefined(p, typeof(FetchKey))).ToList();
        }

        public static PropertyInfo Field(Type type, string name)
        {
            return Fields(type).FirstOrDefault(p => p.Name == name);
        }

        public static bool IsWriteOnly(PropertyInfo property)
        {
            return Attribute.IsDefined(property, typeof(WriteOnly));
        }

        public static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return Null;
                case byte[] bytes:
                    return Encoding.Unicode.GetString(bytes);
                case DateTime dateTime:
                    return dateTime.ToString(DateFormat, CultureInfo.InvariantCulture);
                case bool flag:
                    return flag ? "True" : "False";
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public static object Parse(string text, Type type)
        {
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            if (text == null || text == Null || (text == string.Empty && plain != typeof(string) && plain != typeof(byte[])))
            {
                return plain == type && type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (plain == typeof(byte[]))
            {
                return Encoding.Unicode.GetBytes(text);
            }
            if (plain == typeof(DateTime)
                && DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTime))
            {
                return dateTime;
            }
            return BaseModel.ConvertExact(text, plain);
        }

        /// <summary>Whether the record's property has the value sent by the client.</summary>
        public static bool Matches(PropertyInfo property, object record, string sent)
        {
            object value = property.GetValue(record);
            if (sent == null || sent == Null || value == null)
            {
                return value == null && (sent == null || sent == Null);
            }
            if (Format(value) == sent)
            {
                return true;
            }
            try
            {
                return property.PropertyType != typeof(string) && Equals(value, Parse(sent, property.PropertyType));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static DateTime Seconds(DateTime dateTime)
        {
            return new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerSecond, dateTime.Kind);
        }
    }
}
