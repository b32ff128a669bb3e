// Stand-in for MAUI Controls (not served here): templates and the item views. An items view realises
// its ItemTemplate once per item of ItemsSource and follows INotifyCollectionChanged.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Microsoft.Maui.Controls
{
    public class DataTemplate
    {
        public DataTemplate()
        {
        }

        // A type: created through the app's services when they can (pages get their view models)
        public DataTemplate(Type type)
        {
            LoadTemplate = () => Maui.Hosting.MauiApp.Create(type);
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            LoadTemplate = loadTemplate;
        }

        public Func<object> LoadTemplate { get; set; }

        public object CreateContent() => LoadTemplate?.Invoke();
    }

    public abstract class Cell : Element
    {
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        View _view;

        public View View
        {
            get => _view;
            set
            {
                Release(_view);
                _view = value;
                Adopt(value);
            }
        }

        internal override IEnumerable<Element> ChildElements() => _view == null ? Enumerable.Empty<Element>() : new Element[] { _view };
    }

    // One element per item, in the items' order; the owner is their parent
    sealed class ItemRealizer
    {
        readonly Element _owner;
        readonly Func<DataTemplate> _template;
        readonly List<Element> _elements = new List<Element>();
        IEnumerable _source;

        public ItemRealizer(Element owner, Func<DataTemplate> template)
        {
            _owner = owner;
            _template = template;
        }

        public IReadOnlyList<Element> Elements => _elements;

        public void SetSource(IEnumerable source)
        {
            if (_source is INotifyCollectionChanged oldNotifier)
            {
                oldNotifier.CollectionChanged -= OnCollectionChanged;
            }
            _source = source;
            if (_source is INotifyCollectionChanged notifier)
            {
                notifier.CollectionChanged += OnCollectionChanged;
            }
            Rebuild();
        }

        /// <summary>
        /// Every item is realised up front and kept for as long as the source holds it, whereas
        /// MAUI's CollectionView and ListView create views only for items being shown and recycle
        /// them.
        /// </summary>
        public void Rebuild()
        {
            foreach (var element in _elements)
            {
                _owner.Release(element);
            }
            _elements.Clear();
            if (_source == null)
            {
                return;
            }
            foreach (var item in _source.Cast<object>().ToList())
            {
                _elements.Add(Realise(item));
            }
        }

        Element Realise(object item)
        {
            // With no template, or with content that is not an Element, the item becomes a Label,
            // and ListView gets one too, whereas a MAUI ListView with no template shows each
            // item's ToString in a TextCell.
            var element = _template()?.CreateContent() as Element ?? new Label { Text = item?.ToString() };
            element.BindingContext = item;
            _owner.Adopt(element);
            return element;
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0 && e.NewStartingIndex <= _elements.Count:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        _elements.Insert(e.NewStartingIndex + i, Realise(e.NewItems[i]));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= _elements.Count:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        _owner.Release(_elements[e.OldStartingIndex]);
                        _elements.RemoveAt(e.OldStartingIndex);
                    }
                    break;
                default:
                    Rebuild();
                    break;
            }
        }
    }

    public interface IItemsLayout
    {
    }

    public class LinearItemsLayout : IItemsLayout
    {
        public LinearItemsLayout(ItemsLayoutOrientation orientation)
        {
            Orientation = orientation;
        }

        public ItemsLayoutOrientation Orientation { get; }

        public double ItemSpacing { get; set; }
    }

    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Of<ItemsView, IEnumerable>(nameof(ItemsSource),
            changed: (v, o, n) => v._items.SetSource((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Of<ItemsView, DataTemplate>(nameof(ItemTemplate),
            changed: (v, o, n) => v._items.Rebuild());

        readonly ItemRealizer _items;

        protected ItemsView()
        {
            _items = new ItemRealizer(this, () => ItemTemplate);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        // The realised item views, one per item, in order (their BindingContext is the item)
        public IReadOnlyList<Element> ItemViews => _items.Elements;

        internal override IEnumerable<Element> ChildElements() => _items.Elements.Concat(base.ChildElements());
    }

    public class SelectableItemsView : ItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Of<SelectableItemsView, SelectionMode>(nameof(SelectionMode));
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Of<SelectableItemsView, IItemsLayout>(nameof(ItemsLayout));

        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public IItemsLayout ItemsLayout
        {
            get => (IItemsLayout)GetValue(ItemsLayoutProperty);
            set => SetValue(ItemsLayoutProperty, value);
        }
    }

    public class CollectionView : SelectableItemsView
    {
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex)
        {
            Group = group;
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Group { get; }

        public object Item { get; }

        public int ItemIndex { get; }
    }

    // Rows are Cells (ViewCell.View holds the row's view)
    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Of<ListView, IEnumerable>(nameof(ItemsSource),
            changed: (v, o, n) => v._items.SetSource((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Of<ListView, DataTemplate>(nameof(ItemTemplate),
            changed: (v, o, n) => v._items.Rebuild());
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Of<ListView, ListViewSelectionMode>(nameof(SelectionMode), ListViewSelectionMode.Single);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Of<ListView, ScrollBarVisibility>(nameof(VerticalScrollBarVisibility));

        readonly ItemRealizer _items;

        public ListView()
        {
            _items = new ItemRealizer(this, () => ItemTemplate);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public ListViewSelectionMode SelectionMode
        {
            get => (ListViewSelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        // The realised rows, one per item, in order (their BindingContext is the item)
        public IReadOnlyList<Element> ItemViews => _items.Elements;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        // The user taps a row
        public void SendItemTapped(object item) =>
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1));

        internal override IEnumerable<Element> ChildElements() => _items.Elements.Concat(base.ChildElements());
    }
}
