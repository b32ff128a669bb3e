// Stand-in for MAUI Controls (not served here): the element tree. Children know their Parent, the
// BindingContext flows from parent to children, names live in name scopes, Loaded is raised once shown.
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public interface INameScope
    {
        object FindByName(string name);

        void RegisterName(string name, object scopedElement);

        void UnregisterName(string name);
    }

    public static class NameScopeExtensions
    {
        /// <summary>
        /// When the named object is of another type, this stub returns default, whereas MAUI casts
        /// the result and throws InvalidCastException.
        /// </summary>
        public static T FindByName<T>(this Element element, string name) => element.FindByName(name) is T found ? found : default;
    }

    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty ClassIdProperty = BindableProperty.Of<Element, string>(nameof(ClassId));

        Element _parent;

        public Element Parent
        {
            get => _parent;
            set
            {
                if (ReferenceEquals(_parent, value))
                {
                    return;
                }
                _parent = value;
                if (value != null)
                {
                    SetInheritedBindingContext(this, value.BindingContext);
                }
                ReapplyTreeBindingsBelow(this);
            }
        }

        public string ClassId
        {
            get => (string)GetValue(ClassIdProperty);
            set => SetValue(ClassIdProperty, value);
        }

        public string StyleId { get; set; }

        // Every child element: content, layout children, realised items, gesture recognizers, toolbar items
        public IEnumerable<Element> LogicalChildren => ChildElements();

        internal virtual IEnumerable<Element> ChildElements() => Enumerable.Empty<Element>();

        // The elements under this one, depth first
        public IEnumerable<Element> Descendants()
        {
            foreach (var child in ChildElements())
            {
                yield return child;
                foreach (var below in child.Descendants())
                {
                    yield return below;
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in ChildElements().ToList())
            {
                SetInheritedBindingContext(child, BindingContext);
            }
            base.OnBindingContextChanged();
        }

        static void ReapplyTreeBindingsBelow(Element element)
        {
            element.ReapplyTreeBindings();
            foreach (var child in element.ChildElements().ToList())
            {
                ReapplyTreeBindingsBelow(child);
            }
        }

        // Makes child one of this element's children
        internal void Adopt(Element child)
        {
            if (child != null)
            {
                child.Parent = this;
                if (this is VisualElement { IsLoaded: true } && child is VisualElement visual)
                {
                    visual.SendLoaded();
                }
            }
        }

        internal void Release(Element child)
        {
            if (child != null && ReferenceEquals(child.Parent, this))
            {
                child.Parent = null;
            }
        }

        public object FindByName(string name)
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                var scope = NameScope.GetNameScope(element);
                if (scope != null)
                {
                    return scope.FindByName(name);
                }
            }
            return null;
        }
    }

    // A list whose items become children of its owner
    sealed class ElementCollection<T> : ObservableCollection<T>
    {
        readonly Element _owner;

        internal ElementCollection(Element owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _owner.Adopt(item as Element);
        }

        protected override void SetItem(int index, T item)
        {
            _owner.Release(this[index] as Element);
            base.SetItem(index, item);
            _owner.Adopt(item as Element);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _owner.Release(item as Element);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items)
            {
                _owner.Release(item as Element);
            }
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; }

        public bool IsFocused { get; }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Of<VisualElement, bool>(nameof(IsVisible), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Of<VisualElement, bool>(nameof(IsEnabled), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Of<VisualElement, double>(nameof(Opacity), 1.0);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Of<VisualElement, double>(nameof(Scale), 1.0);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Of<VisualElement, double>(nameof(WidthRequest), -1.0);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Of<VisualElement, double>(nameof(HeightRequest), -1.0);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Of<VisualElement, double>(nameof(MinimumWidthRequest), -1.0);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Of<VisualElement, Color>(nameof(BackgroundColor));
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Of<VisualElement, Brush>(nameof(Background));
        public static readonly BindableProperty StyleProperty = BindableProperty.Of<VisualElement, Style>(nameof(Style),
            changed: (e, o, n) => e.ApplyStyle((Style)o, (Style)n));

        ResourceDictionary _resources;
        AttachedCollection<Behavior> _behaviors;

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public virtual bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }

        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        public double WidthRequest
        {
            get => (double)GetValue(WidthRequestProperty);
            set => SetValue(WidthRequestProperty, value);
        }

        public double HeightRequest
        {
            get => (double)GetValue(HeightRequestProperty);
            set => SetValue(HeightRequestProperty, value);
        }

        public double MinimumWidthRequest
        {
            get => (double)GetValue(MinimumWidthRequestProperty);
            set => SetValue(MinimumWidthRequestProperty, value);
        }

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        public Style Style
        {
            get => (Style)GetValue(StyleProperty);
            set => SetValue(StyleProperty, value);
        }

        // Nothing is measured: sizes stay at MAUI's "not laid out" -1
        public double Width => -1;

        public double Height => -1;

        public ResourceDictionary Resources
        {
            get => _resources ??= new ResourceDictionary();
            set => _resources = value;
        }

        internal bool HasResources => _resources != null;

        public IList<Behavior> Behaviors => _behaviors ??= new AttachedCollection<Behavior>(b => b.AttachTo(this), b => b.DetachFrom(this));

        bool _focused;

        public bool IsLoaded { get; private set; }

        public event EventHandler Loaded;

        public event EventHandler<FocusEventArgs> Focused;

        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// Added handlers are dropped, so SizeChanged never fires in this stub, whereas MAUI raises
        /// it each time layout gives the element a new size.
        /// </summary>
        public event EventHandler SizeChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        // Nothing is measured
        protected virtual void InvalidateMeasure()
        {
        }

        /// <summary>
        /// Always returns true and raises Focused without asking a platform view, and focusing this
        /// element does not unfocus another one, whereas MAUI's Focus goes through the platform and
        /// returns false when focus could not be set.
        /// </summary>
        public bool Focus()
        {
            if (!_focused)
            {
                _focused = true;
                Focused?.Invoke(this, new FocusEventArgs(this, true));
            }
            return true;
        }

        public void Unfocus()
        {
            if (_focused)
            {
                _focused = false;
                Unfocused?.Invoke(this, new FocusEventArgs(this, false));
            }
        }

                // Raised once, when the element is first part of a shown page
        internal void SendLoaded()
        {
            if (IsLoaded)
            {
                return;
            }
            IsLoaded = true;
            Loaded?.Invoke(this, EventArgs.Empty);
            foreach (var child in ChildElements().OfType<VisualElement>().ToList())
            {
                child.SendLoaded();
            }
        }

        void ApplyStyle(Style old, Style style)
        {
            foreach (var setter in old?.AllSetters() ?? Enumerable.Empty<Setter>())
            {
                SetStyleValue(setter.Property, null, false);
            }
            foreach (var setter in style?.AllSetters() ?? Enumerable.Empty<Setter>())
            {
                if (setter.Property != null && TypeConversion.TryConvert(setter.Value, setter.Property.ReturnType, out object value))
                {
                    SetStyleValue(setter.Property, value, true);
                }
            }
        }
    }

    // Behaviors: attached to their element, not its children
    sealed class AttachedCollection<T> : Collection<T>
    {
        readonly Action<T> _attach;
        readonly Action<T> _detach;

        public AttachedCollection(Action<T> attach, Action<T> detach)
        {
            _attach = attach;
            _detach = detach;
        }

        /// <summary>
        /// Only insertion and removal reach _attach and _detach: Clear and the indexer setter
        /// change the list without detaching or attaching anything, whereas MAUI's Behaviors
        /// collection also detaches on clear and on replacement.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _attach(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _detach(item);
        }
    }

    public class View : VisualElement, IView
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Of<View, Thickness>(nameof(Margin));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Of<View, LayoutOptions>(nameof(HorizontalOptions), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Of<View, LayoutOptions>(nameof(VerticalOptions), LayoutOptions.Fill);

        ElementCollection<IGestureRecognizer> _gestureRecognizers;

        public Thickness Margin
        {
            get => (Thickness)GetValue(MarginProperty);
            set => SetValue(MarginProperty, value);
        }

        public LayoutOptions HorizontalOptions
        {
            get => (LayoutOptions)GetValue(HorizontalOptionsProperty);
            set => SetValue(HorizontalOptionsProperty, value);
        }

        public LayoutOptions VerticalOptions
        {
            get => (LayoutOptions)GetValue(VerticalOptionsProperty);
            set => SetValue(VerticalOptionsProperty, value);
        }

        public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers ??= new ElementCollection<IGestureRecognizer>(this);

        internal override IEnumerable<Element> ChildElements() =>
            _gestureRecognizers?.OfType<Element>() ?? Enumerable.Empty<Element>();
    }
}

namespace Microsoft.Maui.Controls.Internals
{
    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope));

        readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public object FindByName(string name) => _names.TryGetValue(name, out var found) ? found : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name))
            {
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            }
            _names[name] = scopedElement;
        }

        public void UnregisterName(string name) => _names.Remove(name);

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }
}
