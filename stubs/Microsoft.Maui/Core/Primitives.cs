// Stand-in for MAUI Core (not served here): the value types and enums that the app's views take.
using Microsoft.Maui.Controls;

namespace Microsoft.Maui
{
    // What a layout holds
    public interface IView
    {
    }

    // Given to Application.CreateWindow; the stand-in passes null
    public interface IActivationState
    {
    }

    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize)
            : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize)
            : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

        public bool Equals(Thickness other) => Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;

        public override bool Equals(object obj) => obj is Thickness other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);

        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto
    }

    public readonly struct GridLength : IEquatable<GridLength>
    {
        public GridLength(double value)
            : this(value, GridUnitType.Absolute)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            // Any value is stored as given here, whereas MAUI's GridLength throws
            // ArgumentException for a negative or NaN value or an undefined GridUnitType.
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }

        public GridUnitType GridUnitType { get; }

        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);

        public static GridLength Star => new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

        public bool Equals(GridLength other) => Value == other.Value && GridUnitType == other.GridUnitType;

        public override bool Equals(object obj) => obj is GridLength other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);

        public override string ToString() => GridUnitType == GridUnitType.Auto ? "Auto" : GridUnitType == GridUnitType.Star ? Value + "*" : Value.ToString();
    }

    public class Keyboard
    {
        readonly string _name;

        Keyboard(string name)
        {
            _name = name;
        }

        public static Keyboard Default { get; } = new Keyboard(nameof(Default));

        public static Keyboard Numeric { get; } = new Keyboard(nameof(Numeric));

        public static Keyboard Telephone { get; } = new Keyboard(nameof(Telephone));

        public override string ToString() => _name;
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End,
        Justify
    }

    public enum LineBreakMode
    {
        NoWrap,
        WordWrap,
        CharacterWrap,
        HeadTruncation,
        TailTruncation,
        MiddleTruncation
    }

    [Flags]
    public enum TextDecorations
    {
        None = 0,
        Underline = 1,
        Strikethrough = 2
    }

    [Flags]
    public enum SwipeDirection
    {
        Right = 1,
        Left = 2,
        Up = 4,
        Down = 8
    }

    public enum ScrollOrientation
    {
        Vertical,
        Horizontal,
        Both,
        Neither
    }

    public enum ScrollBarVisibility
    {
        Default,
        Always,
        Never
    }

    public enum FlyoutBehavior
    {
        Disabled,
        Flyout,
        Locked
    }

    public enum Aspect
    {
        AspectFit,
        AspectFill,
        Fill,
        Center
    }
}

namespace Microsoft.Maui.Controls
{
    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1,
        Italic = 2
    }

    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill
    }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; set; }

        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal
    }

    public enum ScrollToPosition
    {
        MakeVisible,
        Start,
        Center,
        End
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public enum ListViewSelectionMode
    {
        None,
        Single
    }

    public enum ItemsLayoutOrientation
    {
        Vertical,
        Horizontal
    }

    public enum EditorAutoSizeOption
    {
        Disabled,
        TextChanges
    }

    public abstract class Brush : Element
    {
        public static SolidColorBrush Transparent => new SolidColorBrush(Graphics.Colors.Transparent);

        public static implicit operator Brush(Graphics.Color color) => new SolidColorBrush(color);
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Graphics.Color color)
        {
            Color = color;
        }

        public Graphics.Color Color { get; set; }

        public override bool Equals(object obj) => obj is SolidColorBrush other && Equals(Color, other.Color);

        public override int GetHashCode() => Color?.GetHashCode() ?? 0;
    }

    // An image is only its name or its bytes: nothing is drawn
    public abstract class ImageSource : Element
    {
        public virtual bool IsEmpty => false;

        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        /// <summary>
        /// The stream function here runs on whichever thread calls Stream, and its
        /// CancellationToken is ignored; MAUI wraps it as Task.Run(stream, token).
        /// </summary>
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };

        /// <summary>
        /// Every string becomes a FileImageSource here, even an absolute web address, whereas MAUI
        /// turns an absolute URI that is not a file URI into a UriImageSource.
        /// </summary>
        public static implicit operator ImageSource(string source) => FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override bool IsEmpty => string.IsNullOrEmpty(File);

        public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };

        public override string ToString() => File;
    }

    /// <summary>
    /// With no IsEmpty override, this source never counts as empty, even when Stream is null,
    /// whereas MAUI's reports empty when Stream is null.
    /// </summary>
    public sealed class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }

        public override string ToString() => "stream";
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
