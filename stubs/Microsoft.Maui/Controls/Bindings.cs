// Stand-in for MAUI Controls (not served here): Binding, RelativeSource and the expression
// that walks a dotted/indexed path, listens to INotifyPropertyChanged along it and pushes two-way values back.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Microsoft.Maui.Controls
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }

        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public object Source { get; set; }
    }

    /// <summary>
    /// MAUI also has a TemplatedParent mode, which this stub lacks.
    /// </summary>
    public enum RelativeBindingSourceMode
    {
        Self,
        FindAncestor,
        FindAncestorBindingContext
    }

    /// <summary>
    /// This stub has no AncestorLevel, so FindAncestor modes always stop at the nearest matching
    /// ancestor. In MAUI, AncestorLevel can skip matches further up.
    /// </summary>
    public sealed class RelativeBindingSource
    {
        public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null)
        {
            Mode = mode;
            AncestorType = ancestorType;
        }

        public RelativeBindingSourceMode Mode { get; }

        public Type AncestorType { get; }

        public static RelativeBindingSource Self { get; } = new RelativeBindingSource(RelativeBindingSourceMode.Self);
    }

    // One binding at work on one target property
    sealed class BindingExpression
    {
        readonly BindableObject _target;
        readonly BindableProperty _property;
        readonly Binding _binding;
        readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _listening = new();
        bool _pushing;
        bool _attached;
        bool _applied;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            _target = target;
            _property = property;
            _binding = binding;
        }

        BindingMode Mode => _binding.Mode != BindingMode.Default ? _binding.Mode : _property.DefaultBindingMode;

        public bool FlowsBack => Mode == BindingMode.TwoWay || Mode == BindingMode.OneWayToSource;

        public bool DependsOnTree => _binding.Source is RelativeBindingSource r && r.Mode != RelativeBindingSourceMode.Self;

        public void Attach()
        {
            _attached = true;
            if (Mode == BindingMode.OneWayToSource)
            {
                PushToSource(_target.GetValue(_property));
                return;
            }
            Apply();
        }

        public void Detach()
        {
            _attached = false;
            Unlisten();
        }

        void Unlisten()
        {
            foreach (var (source, handler) in _listening)
            {
                source.PropertyChanged -= handler;
            }
            _listening.Clear();
        }

        object ResolveSource()
        {
            switch (_binding.Source)
            {
                case RelativeBindingSource relative:
                    return ResolveRelative(relative);
                case null:
                    return _property == BindableObject.BindingContextProperty ? _target.InheritedContext : _target.BindingContext;
                default:
                    return _binding.Source;
            }
        }

        // Self, the nearest ancestor of a type, or (for a type that is no element) the nearest ancestor's BindingContext of that type
        object ResolveRelative(RelativeBindingSource relative)
        {
            if (relative.Mode == RelativeBindingSourceMode.Self)
            {
                return _target;
            }
            bool byContext = relative.Mode == RelativeBindingSourceMode.FindAncestorBindingContext;
            for (var element = (_target as Element)?.Parent; element != null; element = element.Parent)
            {
                object candidate = byContext ? element.BindingContext : element;
                if (relative.AncestorType?.IsInstanceOfType(candidate) == true)
                {
                    return candidate;
                }
            }
            return null;
        }

        // Source to target
        public void Apply()
        {
            if (!_attached || _pushing || Mode == BindingMode.OneWayToSource)
            {
                return;
            }
            Unlisten();
            object source = ResolveSource();
            bool resolved = TryWalk(source, Mode != BindingMode.OneTime, out object value, out _, out _);
            if (!resolved)
            {
                // nothing to bind to yet (no BindingContext, no ancestor): the target keeps its value
                if (source == null && (_binding.Source is RelativeBindingSource || !_applied))
                {
                    return;
                }
                // This stub's bindings have no FallbackValue or TargetNullValue, so a path that
                // does not resolve always gives the property's default value. MAUI would give
                // FallbackValue when one is set.
                value = _property.DefaultValue;
            }
            else
            {
                if (_binding.Converter != null)
                {
                    value = _binding.Converter.Convert(value, _property.ReturnType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
                }
                if (_binding.StringFormat != null && (_property.ReturnType == typeof(string) || _property.ReturnType == typeof(object)))
                {
                    value = string.Format(CultureInfo.CurrentCulture, _binding.StringFormat, value);
                }
            }
            if (TypeConversion.TryConvert(value, _property.ReturnType, out object converted))
            {
                _applied = true;
                _target.SetValueFromBinding(_property, converted);
            }
        }

        // Target to source, for two-way and one-way-to-source bindings
        public void PushToSource(object value)
        {
            if (!_attached || !FlowsBack || _pushing)
            {
                return;
            }
            if (!TryWalk(ResolveSource(), false, out _, out object owner, out PathStep last) || owner == null || last == null)
            {
                return;
            }
            if (_binding.Converter != null)
            {
                value = _binding.Converter.ConvertBack(value, last.ValueType(owner), _binding.ConverterParameter, CultureInfo.CurrentUICulture);
            }
            if (!TypeConversion.TryConvert(value, last.ValueType(owner), out object converted))
            {
                return;
            }
            try
            {
                _pushing = true;
                last.Set(owner, converted);
            }
            catch (TargetInvocationException)
            {
                // a value the source refuses stays in the view, as in MAUI
            }
            finally
            {
                _pushing = false;
            }
        }

        bool TryWalk(object source, bool listen, out object value, out object owner, out PathStep last)
        {
            value = source;
            owner = null;
            last = null;
            var steps = PathStep.Parse(_binding.Path);
            if (steps.Count == 0)
            {
                return source != null;
            }
            object current = source;
            foreach (var step in steps)
            {
                if (current == null)
                {
                    value = null;
                    return false;
                }
                if (listen && current is INotifyPropertyChanged notifier)
                {
                    Listen(notifier, step.ListenName);
                }
                owner = current;
                last = step;
                if (!step.TryGet(current, out current))
                {
                    value = null;
                    return false;
                }
            }
            value = current;
            return true;
        }

        void Listen(INotifyPropertyChanged notifier, string name)
        {
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || (name == "Item[]" && e.PropertyName.StartsWith("Item", StringComparison.Ordinal)))
                {
                    Apply();
                }
            };
            notifier.PropertyChanged += handler;
            _listening.Add((notifier, handler));
        }
    }

    // One step of a binding path: a property ("Chat"), or an indexer ("[0]", "Items[key]" is two steps)
    sealed class PathStep
    {
        string _name;
        string _index;

        public string ListenName => _index != null ? "Item[]" : _name;

        public static List<PathStep> Parse(string path)
        {
            var steps = new List<PathStep>();
            if (string.IsNullOrWhiteSpace(path) || path.Trim() == ".")
            {
                return steps;
            }
            foreach (var raw in path.Trim().Split('.'))
            {
                string part = raw.Trim();
                int bracket = part.IndexOf('[');
                if (bracket < 0)
                {
                    steps.Add(new PathStep { _name = part });
                    continue;
                }
                if (bracket > 0)
                {
                    steps.Add(new PathStep { _name = part.Substring(0, bracket) });
                }
                while (bracket >= 0)
                {
                    int end = part.IndexOf(']', bracket);
                    steps.Add(new PathStep { _index = part.Substring(bracket + 1, end - bracket - 1).Trim() });
                    bracket = part.IndexOf('[', end);
                }
            }
            return steps;
        }

        PropertyInfo Property(object owner)
        {
            var type = owner.GetType();
            if (_index == null)
            {
                return type.GetProperty(_name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
                    ?? type.GetInterfaces().Select(i => i.GetProperty(_name)).FirstOrDefault(p => p != null);
            }
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.GetIndexParameters().Length == 1);
        }

        object IndexArgument(PropertyInfo indexer) => TypeConversion.FromString(_index, indexer.GetIndexParameters()[0].ParameterType);

        public Type ValueType(object owner) => Property(owner)?.PropertyType ?? typeof(object);

        public bool TryGet(object owner, out object value)
        {
            value = null;
            if (_index != null && owner is IList list && int.TryParse(_index, out int i))
            {
                if (i < 0 || i >= list.Count)
                {
                    return false;
                }
                value = list[i];
                return true;
            }
            var property = Property(owner);
            if (property == null || !property.CanRead)
            {
                return false;
            }
            try
            {
                value = _index == null ? property.GetValue(owner) : property.GetValue(owner, new[] { IndexArgument(property) });
                return true;
            }
            catch (TargetInvocationException)
            {
                return false;
            }
        }

        public void Set(object owner, object value)
        {
            var property = Property(owner);
            if (property == null || !property.CanWrite)
            {
                return;
            }
            if (_index == null)
            {
                property.SetValue(owner, value);
            }
            else
            {
                property.SetValue(owner, value, new[] { IndexArgument(property) });
            }
        }
    }
}
