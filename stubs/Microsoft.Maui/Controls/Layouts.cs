// Stand-in for MAUI Controls (not served here): layouts and content holders. Children become child
// elements (parent, binding context); nothing is measured or arranged.
using System.Collections;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    /// <summary>
    /// Layouts and holders here only keep their children and property values. Layout forwards every
    /// IList&lt;IView&gt; member to an ElementCollection owned by the layout. ContentView, Border
    /// and ScrollView pass the old Content to Release and the new one to Adopt when it changes, and
    /// list it in ChildElements so that walks of the tree reach it. Scrolling and refreshing happen
    /// only when the host calls SendScrolled or SendRefresh.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public abstract class Layout : View, IList<IView>
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Of<Layout, Thickness>(nameof(Padding));

        readonly ElementCollection<IView> _children;

        protected Layout()
        {
            _children = new ElementCollection<IView>(this);
        }

        public IList<IView> Children => _children;

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        internal override IEnumerable<Element> ChildElements() => _children.OfType<Element>().Concat(base.ChildElements());

        public IView this[int index]
        {
            get => _children[index];
            set => _children[index] = value;
        }

        public int Count => _children.Count;

        public bool IsReadOnly => false;

        public void Add(IView child) => _children.Add(child);

        public void Clear() => _children.Clear();

        public bool Contains(IView item) => _children.Contains(item);

        public void CopyTo(IView[] array, int arrayIndex) => _children.CopyTo(array, arrayIndex);

        public int IndexOf(IView item) => _children.IndexOf(item);

        public void Insert(int index, IView item) => _children.Insert(index, item);

        public bool Remove(IView item) => _children.Remove(item);

        public void RemoveAt(int index) => _children.RemoveAt(index);

        public IEnumerator<IView> GetEnumerator() => _children.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class StackBase : Layout
    {
        public static readonly BindableProperty SpacingProperty = BindableProperty.Of<StackBase, double>(nameof(Spacing));

        public double Spacing
        {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }
    }

    public class StackLayout : StackBase
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Of<StackLayout, StackOrientation>(nameof(Orientation));

        public StackOrientation Orientation
        {
            get => (StackOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }
    }

    public class VerticalStackLayout : StackBase
    {
    }

    public class HorizontalStackLayout : StackBase
    {
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Of<RowDefinition, GridLength>(nameof(Height), GridLength.Star);

        public RowDefinition()
        {
        }

        public RowDefinition(GridLength height)
        {
            Height = height;
        }

        public GridLength Height
        {
            get => (GridLength)GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Of<ColumnDefinition, GridLength>(nameof(Width), GridLength.Star);

        public ColumnDefinition()
        {
        }

        public ColumnDefinition(GridLength width)
        {
            Width = width;
        }

        public GridLength Width
        {
            get => (GridLength)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }
    }

    /// <summary>
    /// A plain List here, so adding or removing definitions raises no change notification, whereas
    /// MAUI's definition collections raise one.
    /// </summary>
    public sealed class RowDefinitionCollection : List<RowDefinition>
    {
        public RowDefinitionCollection()
        {
        }

        public RowDefinitionCollection(params RowDefinition[] definitions)
            : base(definitions)
        {
        }
    }

    public sealed class ColumnDefinitionCollection : List<ColumnDefinition>
    {
        public ColumnDefinitionCollection()
        {
        }

        public ColumnDefinitionCollection(params ColumnDefinition[] definitions)
            : base(definitions)
        {
        }
    }

    public class Grid : Layout
    {
        /// <summary>
        /// No validator is passed to these four attached properties, so negative rows and columns
        /// and spans below 1 are stored. MAUI's Grid rejects such values with an exception.
        /// </summary>
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid),
            defaultValueCreator: _ => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid),
            defaultValueCreator: _ => new ColumnDefinitionCollection());
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Of<Grid, double>(nameof(RowSpacing));
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Of<Grid, double>(nameof(ColumnSpacing));

        public RowDefinitionCollection RowDefinitions
        {
            get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty);
            set => SetValue(RowDefinitionsProperty, value);
        }

        public ColumnDefinitionCollection ColumnDefinitions
        {
            get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty);
            set => SetValue(ColumnDefinitionsProperty, value);
        }

        public double RowSpacing
        {
            get => (double)GetValue(RowSpacingProperty);
            set => SetValue(RowSpacingProperty, value);
        }

        public double ColumnSpacing
        {
            get => (double)GetValue(ColumnSpacingProperty);
            set => SetValue(ColumnSpacingProperty, value);
        }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);

        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);

        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);

        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);

        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);

        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);

        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);

        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);
    }

    // Holds one view
    [ContentProperty(nameof(Content))]
    public class ContentView : View
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Of<ContentView, View>(nameof(Content),
            changed: (v, o, n) => v.ContentChanged((View)o, (View)n));
        public static readonly BindableProperty PaddingProperty = BindableProperty.Of<ContentView, Thickness>(nameof(Padding));

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        void ContentChanged(View old, View content)
        {
            Release(old);
            Adopt(content);
        }

        internal override IEnumerable<Element> ChildElements() => (Content == null ? Enumerable.Empty<Element>() : new Element[] { Content }).Concat(base.ChildElements());
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Of<Frame, float>(nameof(CornerRadius), -1f);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Of<Frame, bool>(nameof(HasShadow), true);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Of<Frame, Color>(nameof(BorderColor));

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set => SetValue(HasShadowProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
    }

    [ContentProperty(nameof(Content))]
    public class Border : View
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Of<Border, View>(nameof(Content),
            changed: (v, o, n) => v.ContentChanged((View)o, (View)n));
        public static readonly BindableProperty PaddingProperty = BindableProperty.Of<Border, Thickness>(nameof(Padding));
        public static readonly BindableProperty StrokeProperty = BindableProperty.Of<Border, Brush>(nameof(Stroke));
        public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Of<Border, double>(nameof(StrokeThickness), 1.0);
        public static readonly BindableProperty StrokeShapeProperty = BindableProperty.Of<Border, Shapes.Shape>(nameof(StrokeShape));

        public Shapes.Shape StrokeShape
        {
            get => (Shapes.Shape)GetValue(StrokeShapeProperty);
            set => SetValue(StrokeShapeProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        void ContentChanged(View old, View content)
        {
            Release(old);
            Adopt(content);
        }

        internal override IEnumerable<Element> ChildElements() => (Content == null ? Enumerable.Empty<Element>() : new Element[] { Content }).Concat(base.ChildElements());
    }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        public double ScrollX { get; }

        public double ScrollY { get; }
    }

    [ContentProperty(nameof(Content))]
    public class ScrollView : View
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Of<ScrollView, View>(nameof(Content),
            changed: (v, o, n) => v.ContentChanged((View)o, (View)n));
        public static readonly BindableProperty OrientationProperty = BindableProperty.Of<ScrollView, ScrollOrientation>(nameof(Orientation));

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public ScrollOrientation Orientation
        {
            get => (ScrollOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public double ScrollY { get; private set; }

        public event EventHandler<ScrolledEventArgs> Scrolled;

        // Nothing to scroll: the position stays, Scrolled is raised only by SendScrolled
        public Task ScrollToAsync(double x, double y, bool animated) => Task.CompletedTask;

        /// <summary>
        /// No check is made that the element lies inside this ScrollView, whereas MAUI throws an
        /// ArgumentException for a foreign element. ScrollY stays unchanged and Scrolled is not
        /// raised.
        /// </summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => Task.CompletedTask;

        // For the host: the user scrolled to (x, y)
        public void SendScrolled(double x, double y)
        {
            // Only y is stored. This stub has no ScrollX property, unlike MAUI's ScrollView, so x
            // reaches only the event arguments.
            ScrollY = y;
            Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
        }

        void ContentChanged(View old, View content)
        {
            Release(old);
            Adopt(content);
        }

        internal override IEnumerable<Element> ChildElements() => (Content == null ? Enumerable.Empty<Element>() : new Element[] { Content }).Concat(base.ChildElements());
    }

    // Pull to refresh: IsRefreshing turning true runs Command (as the user's pull does)
    public class RefreshView : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Of<RefreshView, bool>(nameof(IsRefreshing), false, BindingMode.TwoWay,
            (v, o, n) => v.RefreshingChanged((bool)n));
        public static readonly BindableProperty CommandProperty = BindableProperty.Of<RefreshView, System.Windows.Input.ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Of<RefreshView, object>(nameof(CommandParameter));

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public System.Windows.Input.ICommand Command
        {
            get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public event EventHandler Refreshing;

        // For the host: the user pulls to refresh
        public void SendRefresh() => IsRefreshing = true;

        void RefreshingChanged(bool refreshing)
        {
            if (!refreshing)
            {
                return;
            }
            Refreshing?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
