// Stand-in for CommunityToolkit.Maui.Markup (not served here): the fluent helpers that the app's code-built views call.
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Markup
{
    public static class ElementExtensions
    {
        /// <summary>
        /// Unlike the toolkit's Bind, only a path is taken here: there is no mode, converter,
        /// converter parameter, string format or source argument, so the binding always uses the
        /// target property's default mode and the element's BindingContext.
        /// </summary>
        public static T Bind<T>(this T bindable, BindableProperty targetProperty, string path) where T : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path));
            return bindable;
        }

        public static T Invoke<T>(this T bindable, Action<T> action) where T : BindableObject
        {
            action(bindable);
            return bindable;
        }

        public static T Style<T>(this T element, Style style) where T : VisualElement
        {
            element.Style = style;
            return element;
        }

        public static T BackgroundColor<T>(this T element, Color color) where T : VisualElement
        {
            element.BackgroundColor = color;
            return element;
        }

        public static T Row<T>(this T view, int row) where T : BindableObject, IView
        {
            Grid.SetRow(view, row);
            return view;
        }

        /// <summary>
        /// The span defaults to 1 and is always written, so Column(2) also resets a span set
        /// earlier to 1; the toolkit's one-argument Column sets only the column.
        /// </summary>
        public static T Column<T>(this T view, int column, int span = 1) where T : BindableObject, IView
        {
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, span);
            return view;
        }

        public static T CenterHorizontal<T>(this T view) where T : View
        {
            view.HorizontalOptions = LayoutOptions.Center;
            return view;
        }

        public static Label Text(this Label label, string text)
        {
            label.Text = text;
            return label;
        }

        public static ImageButton Source(this ImageButton button, ImageSource source)
        {
            button.Source = source;
            return button;
        }

        public static ImageButton Padding(this ImageButton button, double uniformSize)
        {
            button.Padding = new Thickness(uniformSize);
            return button;
        }
    }

    public static class GridRowsColumns
    {
        public static GridLength Auto => GridLength.Auto;

        public static GridLength Star => GridLength.Star;

        public static class Rows
        {
            public static RowDefinitionCollection Define(params GridLength[] heights)
            {
                var rows = new RowDefinitionCollection();
                rows.AddRange(heights.Select(h => new RowDefinition { Height = h }));
                return rows;
            }
        }

        public static class Columns
        {
            public static ColumnDefinitionCollection Define(params GridLength[] widths)
            {
                var columns = new ColumnDefinitionCollection();
                columns.AddRange(widths.Select(w => new ColumnDefinition { Width = w }));
                return columns;
            }
        }
    }
}
