// Stand-in for MAUI Controls (not served here): bindable properties hold values in layers
// (local over style over default) and raise PropertyChanged; bindings attach per property.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        public delegate object CoerceValueDelegate(BindableObject bindable, object value);

        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            BindingPropertyChangedDelegate propertyChanged, CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator)
        {
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            DefaultValue = defaultValue ?? (returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null ? Activator.CreateInstance(returnType) : null);
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            PropertyChanged = propertyChanged;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
        }

        public string PropertyName { get; }

        public Type ReturnType { get; }

        public Type DeclaringType { get; }

        public object DefaultValue { get; }

        public BindingMode DefaultBindingMode { get; }

        internal BindingPropertyChangedDelegate PropertyChanged { get; }

        internal CoerceValueDelegate CoerceValue { get; }

        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangedDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            // The validateValue and propertyChanging delegates are accepted but never stored or
            // called. In MAUI, a validateValue that returns false makes SetValue throw an
            // ArgumentException, and propertyChanging runs before each change.
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged, coerceValue, defaultValueCreator);
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangedDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
        }

        // The stand-in's own shorthand
        internal static BindableProperty Of<TOwner, TValue>(string name, object defaultValue = null, BindingMode mode = BindingMode.OneWay,
            Action<TOwner, object, object> changed = null)
            where TOwner : BindableObject
        {
            return Create(name, typeof(TValue), typeof(TOwner), defaultValue, mode,
                propertyChanged: changed == null ? null : (b, o, n) => changed((TOwner)b, o, n));
        }

        public override string ToString() => DeclaringType.Name + "." + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject));

        sealed class Slot
        {
            public object Local;
            public bool HasLocal;
            public object Styled;
            public bool HasStyled;
            public object Default;
            public bool HasDefault;
            public BindingExpression Binding;
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        object _inheritedContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public IDispatcher Dispatcher => UiDispatcher.Instance;

        Slot SlotOf(BindableProperty property, bool create)
        {
            if (!_slots.TryGetValue(property, out var slot) && create)
            {
                slot = new Slot();
                _slots[property] = slot;
            }
            return slot;
        }

        object Effective(BindableProperty property, Slot slot)
        {
            if (slot != null)
            {
                if (slot.HasLocal)
                {
                    return slot.Local;
                }
                if (slot.HasStyled)
                {
                    return slot.Styled;
                }
                if (slot.HasDefault)
                {
                    return slot.Default;
                }
            }
            if (property == BindingContextProperty)
            {
                return _inheritedContext;
            }
            if (property.DefaultValueCreator != null)
            {
                slot = SlotOf(property, true);
                slot.Default = property.DefaultValueCreator(this);
                slot.HasDefault = true;
                return slot.Default;
            }
            return property.DefaultValue;
        }

        public object GetValue(BindableProperty property) => Effective(property, SlotOf(property, false));

        // A value set by the program (or the host): replaces one-way bindings, flows back through two-way ones
        public void SetValue(BindableProperty property, object value)
        {
            var slot = SlotOf(property, true);
            if (slot.Binding != null && !slot.Binding.FlowsBack)
            {
                RemoveBinding(property);
            }
            Store(property, slot, 0, value, true);
        }

        internal void SetValueFromBinding(BindableProperty property, object value) => Store(property, SlotOf(property, true), 0, value, false);

        internal void SetStyleValue(BindableProperty property, object value, bool set) => Store(property, SlotOf(property, true), 1, value, false, !set);

        void Store(BindableProperty property, Slot slot, int layer, object value, bool flowBack, bool clear = false)
        {
            object old = Effective(property, slot);
            if (!clear && property.CoerceValue != null)
            {
                value = property.CoerceValue(this, value);
            }
            if (layer == 0)
            {
                slot.Local = value;
                slot.HasLocal = !clear;
            }
            else
            {
                slot.Styled = value;
                slot.HasStyled = !clear;
            }
            object now = Effective(property, slot);
            if (flowBack && slot.Binding != null)
            {
                slot.Binding.PushToSource(now);
            }
            if (Equals(old, now))
            {
                return;
            }
            if (property == BindingContextProperty)
            {
                ContextChanged();
                return;
            }
            property.PropertyChanged?.Invoke(this, old, now);
            OnPropertyChanged(property.PropertyName);
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            var slot = bindable.SlotOf(BindingContextProperty, false);
            object old = bindable.BindingContext;
            bindable._inheritedContext = value;
            if (slot != null && (slot.HasLocal || slot.Binding != null))
            {
                // its own context stands, but a binding of BindingContext reads the parent's
                slot.Binding?.Apply();
                return;
            }
            if (!ReferenceEquals(old, value))
            {
                bindable.ContextChanged();
            }
        }

        internal object InheritedContext => _inheritedContext;

        void ContextChanged()
        {
            foreach (var slot in _slots.ToList())
            {
                if (slot.Key != BindingContextProperty)
                {
                    slot.Value.Binding?.Apply();
                }
            }
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(BindingContext));
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            var slot = SlotOf(targetProperty, true);
            // Only a plain Binding is accepted: any other BindingBase throws an
            // InvalidCastException in this cast, where MAUI also takes other binding kinds.
            slot.Binding = new BindingExpression(this, targetProperty, (Binding)binding);
            slot.Binding.Attach();
        }

        public void SetBinding(BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            string stringFormat = null)
        {
            SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
        }

        public void RemoveBinding(BindableProperty property)
        {
            var slot = SlotOf(property, false);
            if (slot?.Binding != null)
            {
                slot.Binding.Detach();
                slot.Binding = null;
            }
        }

        // Bindings whose source is found up the element tree look again when the tree changes
        internal void ReapplyTreeBindings()
        {
            foreach (var slot in _slots.Values.ToList())
            {
                if (slot.Binding != null && slot.Binding.DependsOnTree)
                {
                    slot.Binding.Apply();
                }
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Light or dark value, after Application.Current.RequestedTheme
        public void SetAppTheme<T>(BindableProperty targetProperty, T light, T dark)
        {
            // This stores the theme's value once as a local value, so it does not follow later
            // changes of UserAppTheme or of the system theme. MAUI's SetAppTheme updates the
            // target when the theme changes.
            SetValue(targetProperty, Application.Current?.RequestedTheme == ApplicationModel.AppTheme.Dark ? dark : light);
        }
    }
}
