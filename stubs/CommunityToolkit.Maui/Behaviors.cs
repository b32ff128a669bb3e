// Stand-in for CommunityToolkit.Maui (not served here): behaviors. EventToCommandBehavior runs its
// command when the named event of the element it is attached to is raised; the status bar has no colour here.
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Behaviors
{
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        private VisualElement _element;
        private EventInfo _event;
        private Delegate _handler;

        public string EventName { get; set; }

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

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _element = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
            _event = bindable.GetType().GetEvent(EventName) ?? throw new ArgumentException("No event " + EventName + " on " + bindable.GetType().Name);
            MethodInfo invoke = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, invoke);
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            _event?.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            _element = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _element.BindingContext;
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // as the toolkit's: the event args go to the command only through an EventArgsConverter (none here)
            object parameter = CommandParameter;
            if (Command?.CanExecute(parameter) == true)
            {
                Command.Execute(parameter);
            }
        }
    }

    public class StatusBarBehavior : Behavior<Page>
    {
        /// <summary>
        /// Unlike the toolkit, where StatusBarColor is a bindable property that colours the
        /// platform status bar, this is a plain auto-property, so a binding cannot target it and
        /// setting it has no effect.
        /// </summary>
        public Color StatusBarColor { get; set; }
    }
}
