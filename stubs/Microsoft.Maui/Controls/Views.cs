// Stand-in for MAUI Controls (not served here): the controls. They hold their values; the host reads
// them, and acts through SendClicked, Text, IsChecked, SelectedIndex, Date and Time as a user would.
using System.Collections;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    // Text and font properties shared by the text controls, so that a Label style fits an Entry too
    static class TextProperties
    {
        public static readonly BindableProperty TextColor = BindableProperty.Create("TextColor", typeof(Color), typeof(VisualElement));
        public static readonly BindableProperty FontSize = BindableProperty.Create("FontSize", typeof(double), typeof(VisualElement), 14.0);
        public static readonly BindableProperty FontAttributes = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(VisualElement));
        public static readonly BindableProperty Padding = BindableProperty.Create("Padding", typeof(Thickness), typeof(VisualElement));
        public static readonly BindableProperty VerticalTextAlignment = BindableProperty.Create("VerticalTextAlignment", typeof(TextAlignment), typeof(VisualElement));
        public static readonly BindableProperty Command = BindableProperty.Create("Command", typeof(ICommand), typeof(BindableObject));
        public static readonly BindableProperty CommandParameter = BindableProperty.Create("CommandParameter", typeof(object), typeof(BindableObject));
    }

    // A command's CanExecute joins IsEnabled, as in MAUI's buttons and menu items
    sealed class CommandLink
    {
        readonly BindableObject _owner;
        ICommand _command;

        public CommandLink(BindableObject owner)
        {
            _owner = owner;
            owner.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Command")
                {
                    Relink();
                }
                else if (e.PropertyName == "CommandParameter")
                {
                    Changed(this, EventArgs.Empty);
                }
            };
        }

        ICommand Command => (ICommand)_owner.GetValue(TextProperties.Command);

        object Parameter => _owner.GetValue(TextProperties.CommandParameter);

        public bool CanExecute => Command?.CanExecute(Parameter) ?? true;

        public Action<string> Notify { get; set; }

        void Relink()
        {
            if (_command != null)
            {
                _command.CanExecuteChanged -= Changed;
            }
            _command = Command;
            if (_command != null)
            {
                _command.CanExecuteChanged += Changed;
            }
            Changed(this, EventArgs.Empty);
        }

        void Changed(object sender, EventArgs e) => Notify?.Invoke("IsEnabled");

        public void Execute()
        {
            if (Command?.CanExecute(Parameter) == true)
            {
                Command.Execute(Parameter);
            }
        }
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Of<Label, string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = TextProperties.TextColor;
        public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize;
        public static readonly BindableProperty FontAttributesProperty = TextProperties.FontAttributes;
        public static readonly BindableProperty PaddingProperty = TextProperties.Padding;
        public static readonly BindableProperty VerticalTextAlignmentProperty = TextProperties.VerticalTextAlignment;
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Of<Label, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.WordWrap);
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Of<Label, int>(nameof(MaxLines), -1);
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.Of<Label, TextDecorations>(nameof(TextDecorations));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public TextAlignment VerticalTextAlignment
        {
            get => (TextAlignment)GetValue(VerticalTextAlignmentProperty);
            set => SetValue(VerticalTextAlignmentProperty, value);
        }

        public LineBreakMode LineBreakMode
        {
            get => (LineBreakMode)GetValue(LineBreakModeProperty);
            set => SetValue(LineBreakModeProperty, value);
        }

        public int MaxLines
        {
            get => (int)GetValue(MaxLinesProperty);
            set => SetValue(MaxLinesProperty, value);
        }

        public TextDecorations TextDecorations
        {
            get => (TextDecorations)GetValue(TextDecorationsProperty);
            set => SetValue(TextDecorationsProperty, value);
        }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Of<Button, string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = TextProperties.TextColor;
        public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize;
        public static readonly BindableProperty PaddingProperty = TextProperties.Padding;
        public static readonly BindableProperty CommandProperty = TextProperties.Command;
        public static readonly BindableProperty CommandParameterProperty = TextProperties.CommandParameter;

        readonly CommandLink _command;

        public Button()
        {
            _command = new CommandLink(this) { Notify = name => OnPropertyChanged(name) };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public override bool IsEnabled
        {
            get => base.IsEnabled && _command.CanExecute;
            set => base.IsEnabled = value;
        }

        public event EventHandler Clicked;

        // The user clicks: when enabled, the command runs, then Clicked is raised
        public void SendClicked()
        {
            if (IsEnabled)
            {
                _command.Execute();
                Clicked?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Of<ImageButton, ImageSource>(nameof(Source));
        public static readonly BindableProperty PaddingProperty = TextProperties.Padding;
        public static readonly BindableProperty CommandProperty = TextProperties.Command;
        public static readonly BindableProperty CommandParameterProperty = TextProperties.CommandParameter;

        readonly CommandLink _command;

        public ImageButton()
        {
            _command = new CommandLink(this) { Notify = name => OnPropertyChanged(name) };
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public override bool IsEnabled
        {
            get => base.IsEnabled && _command.CanExecute;
            set => base.IsEnabled = value;
        }

        public event EventHandler Clicked;

        // The user clicks: when enabled, the command runs, then Clicked is raised
        public void SendClicked()
        {
            if (IsEnabled)
            {
                _command.Execute();
                Clicked?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Of<Image, ImageSource>(nameof(Source));
        public static readonly BindableProperty AspectProperty = BindableProperty.Of<Image, Aspect>(nameof(Aspect));

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }

        public string OldTextValue { get; }

        public string NewTextValue { get; }
    }

    // Entry and Editor: Text flows back to the view model (two-way by default)
    public abstract class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Of<InputView, string>(nameof(Text), null, BindingMode.TwoWay,
            (v, o, n) => v.TextChanged?.Invoke(v, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Of<InputView, string>(nameof(Placeholder));
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Of<InputView, Color>(nameof(PlaceholderColor));
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Of<InputView, int>(nameof(MaxLength), int.MaxValue);
        public static readonly BindableProperty IsSpellCheckEnabledProperty = BindableProperty.Of<InputView, bool>(nameof(IsSpellCheckEnabled), true);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Of<InputView, Keyboard>(nameof(Keyboard), Keyboard.Default);
        public static readonly BindableProperty TextColorProperty = TextProperties.TextColor;
        public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set => SetValue(PlaceholderColorProperty, value);
        }

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        public bool IsSpellCheckEnabled
        {
            get => (bool)GetValue(IsSpellCheckEnabledProperty);
            set => SetValue(IsSpellCheckEnabledProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Of<Entry, bool>(nameof(IsPassword));
        public static readonly BindableProperty SelectionLengthProperty = BindableProperty.Of<Entry, int>(nameof(SelectionLength));

        public int SelectionLength
        {
            get => (int)GetValue(SelectionLengthProperty);
            set => SetValue(SelectionLengthProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }
    }

    public class Editor : InputView
    {
        public static readonly BindableProperty AutoSizeProperty = BindableProperty.Of<Editor, EditorAutoSizeOption>(nameof(AutoSize));

        public EditorAutoSizeOption AutoSize
        {
            get => (EditorAutoSizeOption)GetValue(AutoSizeProperty);
            set => SetValue(AutoSizeProperty, value);
        }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Of<CheckBox, bool>(nameof(IsChecked), false, BindingMode.TwoWay,
            (v, o, n) => v.CheckedChanged?.Invoke(v, new CheckedChangedEventArgs((bool)n)));
        public static readonly BindableProperty ColorProperty = BindableProperty.Of<CheckBox, Color>(nameof(Color));

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    // Checking one unchecks the others of its group: same GroupName on the page, or unnamed siblings
    public class RadioButton : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Of<RadioButton, bool>(nameof(IsChecked), false, BindingMode.TwoWay,
            (v, o, n) => v.CheckedChangedCore((bool)n));
        public static readonly BindableProperty ContentProperty = BindableProperty.Of<RadioButton, object>(nameof(Content));
        public static readonly BindableProperty ValueProperty = BindableProperty.Of<RadioButton, object>(nameof(Value));
        public static readonly BindableProperty GroupNameProperty = BindableProperty.Of<RadioButton, string>(nameof(GroupName));

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string GroupName
        {
            get => (string)GetValue(GroupNameProperty);
            set => SetValue(GroupNameProperty, value);
        }

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        public string ContentAsString() => Content is View ? null : Content?.ToString();

        void CheckedChangedCore(bool isChecked)
        {
            if (isChecked)
            {
                Element scope = Parent;
                if (GroupName != null)
                {
                    while (scope?.Parent != null && scope is not Page)
                    {
                        scope = scope.Parent;
                    }
                }
                var others = scope == null ? Enumerable.Empty<Element>() : GroupName != null ? scope.Descendants() : scope.LogicalChildren;
                foreach (var other in others.OfType<RadioButton>().Where(r => r != this && r.GroupName == GroupName && r.IsChecked).ToList())
                {
                    other.IsChecked = false;
                }
            }
            CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(isChecked));
        }
    }

    // SelectedIndex and SelectedItem follow each other; both flow back to the view model
    public class Picker : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Of<Picker, string>(nameof(Title));
        public static readonly BindableProperty FontSizeProperty = TextProperties.FontSize;
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Of<Picker, IList>(nameof(ItemsSource), changed: (p, o, n) => p.SyncFromIndex());
        /// <summary>
        /// The index is not clamped here. An out-of-range value stays in SelectedIndex while
        /// SyncFromIndex sets SelectedItem to null. MAUI instead coerces SelectedIndex into the
        /// range from -1 to one below the item count.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Of<Picker, int>(nameof(SelectedIndex), -1, BindingMode.TwoWay,
            (p, o, n) => p.IndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Of<Picker, object>(nameof(SelectedItem), null, BindingMode.TwoWay,
            (p, o, n) => p.ItemChanged(n));

        bool _syncing;

        public Picker()
        {
            var items = new System.Collections.ObjectModel.ObservableCollection<string>();
            items.CollectionChanged += (s, e) => SyncFromIndex();
            Items = items;
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public IList<string> Items { get; }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        // What each item of ItemsSource shows (its Path read from the item)
        public BindingBase ItemDisplayBinding { get; set; }

        // The text the user sees for a choice
        public string DisplayTextOf(object item)
        {
            // Only the binding's Path is walked here, so a Converter or StringFormat on
            // ItemDisplayBinding has no effect in this stub. A path that ends at null also gives
            // null here. MAUI applies the whole binding to each item and falls back to the item's
            // ToString when the result is null.
            if (item != null && ItemDisplayBinding is Binding binding)
            {
                object value = item;
                foreach (var step in PathStep.Parse(binding.Path))
                {
                    if (value == null || !step.TryGet(value, out value))
                    {
                        break;
                    }
                }
                return value?.ToString();
            }
            return item?.ToString();
        }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public event EventHandler SelectedIndexChanged;

        // What the user chooses from: ItemsSource, else Items
        public IList Choices => ItemsSource ?? (IList)Items;

        void IndexChanged()
        {
            SyncFromIndex();
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void SyncFromIndex()
        {
            if (_syncing)
            {
                return;
            }
            _syncing = true;
            var choices = Choices;
            int index = SelectedIndex;
            SelectedItem = index >= 0 && index < choices.Count ? choices[index] : null;
            _syncing = false;
        }

        void ItemChanged(object item)
        {
            if (_syncing)
            {
                return;
            }
            _syncing = true;
            SelectedIndex = Choices.IndexOf(item);
            _syncing = false;
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DatePicker : View
    {
        /// <summary>
        /// Date is not held within MinimumDate in this stub, so a date before 1900 is kept as
        /// given. MAUI coerces a set Date into the MinimumDate to MaximumDate range, which would
        /// raise such a date to the minimum.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), null, BindingMode.TwoWay,
            defaultValueCreator: _ => DateTime.Today);
        public static readonly BindableProperty FormatProperty = BindableProperty.Of<DatePicker, string>(nameof(Format), "d");
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Of<DatePicker, DateTime>(nameof(MinimumDate), new DateTime(1900, 1, 1));

        public DateTime MinimumDate
        {
            get => (DateTime)GetValue(MinimumDateProperty);
            set => SetValue(MinimumDateProperty, value);
        }

        public DateTime Date
        {
            get => (DateTime)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public string Format
        {
            get => (string)GetValue(FormatProperty);
            set => SetValue(FormatProperty, value);
        }
    }

    public class TimePicker : View
    {
        public static readonly BindableProperty TimeProperty = BindableProperty.Of<TimePicker, TimeSpan>(nameof(Time), TimeSpan.Zero, BindingMode.TwoWay);
        public static readonly BindableProperty FormatProperty = BindableProperty.Of<TimePicker, string>(nameof(Format), "t");

        public TimeSpan Time
        {
            get => (TimeSpan)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        public string Format
        {
            get => (string)GetValue(FormatProperty);
            set => SetValue(FormatProperty, value);
        }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Of<ActivityIndicator, bool>(nameof(IsRunning));
        public static readonly BindableProperty ColorProperty = BindableProperty.Of<ActivityIndicator, Color>(nameof(Color));

        public bool IsRunning
        {
            get => (bool)GetValue(IsRunningProperty);
            set => SetValue(IsRunningProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Of<BoxView, Color>(nameof(Color));

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
    }

    public static class ToolTipProperties
    {
        public static readonly BindableProperty TextProperty = BindableProperty.CreateAttached("Text", typeof(object), typeof(ToolTipProperties));

        public static object GetText(BindableObject bindable) => bindable.GetValue(TextProperty);

        public static void SetText(BindableObject bindable, object value) => bindable.SetValue(TextProperty, value);
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    // Only Border.StrokeShape takes one
    public abstract class Shape : View
    {
    }

    /// <summary>
    /// Empty in this stub. Unlike MAUI's Rectangle, it has no RadiusX, RadiusY, Fill or Stroke and
    /// draws nothing.
    /// </summary>
    public class Rectangle : Shape
    {
    }
}

namespace Microsoft.Maui.Controls
{
    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Of<Switch, bool>(nameof(IsToggled), false, BindingMode.TwoWay,
            (v, o, n) => v.Toggled?.Invoke(v, new ToggledEventArgs((bool)n)));
        public static readonly BindableProperty ThumbColorProperty = BindableProperty.Of<Switch, Graphics.Color>(nameof(ThumbColor));

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }

        public Graphics.Color ThumbColor
        {
            get => (Graphics.Color)GetValue(ThumbColorProperty);
            set => SetValue(ThumbColorProperty, value);
        }

        public event EventHandler<ToggledEventArgs> Toggled;
    }
}
