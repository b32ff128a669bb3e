// Stand-in for MAUI Controls (not served here): gesture recognizers. They are children of their view
// (so they share its BindingContext); the host calls SendTapped / SendSwiped as a user's finger would.
using System.Windows.Input;

namespace Microsoft.Maui.Controls
{
    /// <summary>
    /// A recognizer here never senses input: the public SendTapped and SendSwiped play the user.
    /// Each runs Command only when CanExecute allows it, then raises its event with
    /// CommandParameter.
    /// </summary>
    public interface IGestureRecognizer
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        /// <summary>
        /// This is the same property object as SwipeGestureRecognizer.CommandProperty, both taken
        /// from TextProperties, whereas MAUI declares a separate one on each class.
        /// </summary>
        public static readonly BindableProperty CommandProperty = TextProperties.Command;
        public static readonly BindableProperty CommandParameterProperty = TextProperties.CommandParameter;
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Of<TapGestureRecognizer, int>(nameof(NumberOfTapsRequired), 1);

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

        public int NumberOfTapsRequired
        {
            get => (int)GetValue(NumberOfTapsRequiredProperty);
            set => SetValue(NumberOfTapsRequiredProperty, value);
        }

        public event EventHandler<TappedEventArgs> Tapped;

        // The user taps the view (as many times as NumberOfTapsRequired): the command runs, then Tapped
        public void SendTapped(View sender)
        {
            var parameter = CommandParameter;
            if (Command?.CanExecute(parameter) == true)
            {
                Command.Execute(parameter);
            }
            Tapped?.Invoke(sender, new TappedEventArgs(parameter));
        }
    }

    public class SwipedEventArgs : EventArgs
    {
        public SwipedEventArgs(object parameter, SwipeDirection direction)
        {
            Parameter = parameter;
            Direction = direction;
        }

        public object Parameter { get; }

        public SwipeDirection Direction { get; }
    }

    public sealed class SwipeGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = TextProperties.Command;
        public static readonly BindableProperty CommandParameterProperty = TextProperties.CommandParameter;
        public static readonly BindableProperty DirectionProperty = BindableProperty.Of<SwipeGestureRecognizer, SwipeDirection>(nameof(Direction));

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

        public SwipeDirection Direction
        {
            get => (SwipeDirection)GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }

        public event EventHandler<SwipedEventArgs> Swiped;

        // The user swipes the view in a direction: the command runs, then Swiped
        public void SendSwiped(View sender, SwipeDirection direction)
        {
            var parameter = CommandParameter;
            if (Command?.CanExecute(parameter) == true)
            {
                Command.Execute(parameter);
            }
            Swiped?.Invoke(sender, new SwipedEventArgs(parameter, direction));
        }
    }
}
