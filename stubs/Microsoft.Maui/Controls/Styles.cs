// Stand-in for MAUI Controls (not served here): resource dictionaries (with merged ones), styles with
// setters and BasedOn, behaviors.
using System.Collections;

namespace Microsoft.Maui.Controls
{
    /// <summary>
    /// Resource dictionaries, styles and behaviors here only hold their values; setting Source
    /// stores the Uri and reads nothing, unlike MAUI, whose XAML loader loads the referenced
    /// dictionary's resources.
    /// </summary>
    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        // Set by the XAML loader: the XAML this dictionary was read from
        public Uri Source { get; set; }

        public object this[string key]
        {
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => _values[key] = value;
        }

        public bool TryGetValue(string key, out object value)
        {
            if (_values.TryGetValue(key, out value))
            {
                return true;
            }
            foreach (var merged in MergedDictionaries.Reverse())
            {
                if (merged.TryGetValue(key, out value))
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsKey(string key) => TryGetValue(key, out _);

        public void Add(string key, object value) => _values.Add(key, value);

        public bool Remove(string key) => _values.Remove(key);

        public ICollection<string> Keys => _values.Keys;

        public ICollection<object> Values => _values.Values;

        public int Count => _values.Count;

        public bool IsReadOnly => false;

        public void Clear() => _values.Clear();

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => _values.Add(item.Key, item.Value);

        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_values).Contains(item);

        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_values).CopyTo(array, arrayIndex);

        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => _values.Remove(item.Key);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Setter
    {
        public BindableProperty Property { get; set; }

        public object Value { get; set; }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; }

        public Style BasedOn { get; set; }

        public bool ApplyToDerivedTypes { get; set; }

        public IList<Setter> Setters { get; } = new List<Setter>();

        // BasedOn's setters first, so that this style's own win
        internal IEnumerable<Setter> AllSetters() => (BasedOn?.AllSetters() ?? Enumerable.Empty<Setter>()).Concat(Setters);
    }

    public abstract class Behavior : BindableObject
    {
        protected Behavior()
            : this(typeof(BindableObject))
        {
        }

        internal Behavior(Type associatedType)
        {
            AssociatedType = associatedType;
        }

        protected Type AssociatedType { get; }

        /// <summary>
        /// No check against AssociatedType is made here, so a mismatched object fails only at the
        /// cast in Behavior&lt;T&gt; with InvalidCastException; MAUI's Behavior throws
        /// InvalidOperationException before OnAttachedTo runs.
        /// </summary>
        internal void AttachTo(BindableObject bindable) => OnAttachedTo(bindable);

        internal void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        protected virtual void OnAttachedTo(BindableObject bindable)
        {
        }

        protected virtual void OnDetachingFrom(BindableObject bindable)
        {
        }
    }

    public abstract class Behavior<T> : Behavior
        where T : BindableObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            OnAttachedTo((T)bindable);
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            OnDetachingFrom((T)bindable);
            base.OnDetachingFrom(bindable);
        }

        protected virtual void OnAttachedTo(T bindable)
        {
        }

        protected virtual void OnDetachingFrom(T bindable)
        {
        }
    }
}
