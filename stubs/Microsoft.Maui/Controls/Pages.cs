// Stand-in for MAUI Controls (not served here): pages, toolbar items and navigation. Appearing and
// Disappearing follow what is shown; alerts go through Dialogs.
using System.Windows.Input;

namespace Microsoft.Maui.Controls
{
    /// <summary>
    /// MAUI's INavigation also has the modal stack with its own push and pop, PopToRootAsync,
    /// InsertPageBefore and RemovePage; this one offers only NavigationStack, PushAsync and
    /// PopAsync.
    /// </summary>
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }

        Task PushAsync(Page page);

        Task PushAsync(Page page, bool animated);

        Task<Page> PopAsync();

        Task<Page> PopAsync(bool animated);
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Of<MenuItem, string>(nameof(Text));
        public static readonly BindableProperty CommandProperty = TextProperties.Command;
        public static readonly BindableProperty CommandParameterProperty = TextProperties.CommandParameter;
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Of<MenuItem, bool>(nameof(IsEnabled), true);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Of<MenuItem, ImageSource>(nameof(IconImageSource));

        readonly CommandLink _command;

        public MenuItem()
        {
            _command = new CommandLink(this) { Notify = name => OnPropertyChanged(name) };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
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

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty) && _command.CanExecute;
            set => SetValue(IsEnabledProperty, value);
        }

        public ImageSource IconImageSource
        {
            get => (ImageSource)GetValue(IconImageSourceProperty);
            set => SetValue(IconImageSourceProperty, value);
        }

        public event EventHandler Clicked;

        // The user picks the item: when enabled, Clicked is raised, then the command runs
        public void Activate()
        {
            if (IsEnabled)
            {
                Clicked?.Invoke(this, EventArgs.Empty);
                _command.Execute();
            }
        }
    }

    /// <summary>
    /// MAUI's ToolbarItem adds Order and Priority; this one adds nothing to MenuItem.
    /// </summary>
    public class ToolbarItem : MenuItem
    {
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Of<Page, string>(nameof(Title));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Of<Page, bool>(nameof(IsBusy));

        readonly ElementCollection<ToolbarItem> _toolbarItems;

        public Page()
        {
            _toolbarItems = new ElementCollection<ToolbarItem>(this);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public IList<ToolbarItem> ToolbarItems => _toolbarItems;

        // The navigation of the Shell that shows this page
        public virtual INavigation Navigation => (ShellOf(this) ?? Shell.Current)?.Navigation;

        internal static Shell ShellOf(Element element)
        {
            for (; element != null; element = element.Parent)
            {
                if (element is Shell shell)
                {
                    return shell;
                }
            }
            return null;
        }

        // The route that pushed it
        internal string Route { get; set; }

        // Shown now
        internal bool IsAppeared { get; private set; }

        public event EventHandler Appearing;

        public event EventHandler Disappearing;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        public void SendAppearing()
        {
            if (IsAppeared)
            {
                return;
            }
            IsAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            // Loaded is raised here right after Appearing, whereas MAUI raises Loaded when the
            // platform view joins the visual tree, not from SendAppearing.
            SendLoaded();
        }

        public void SendDisappearing()
        {
            if (!IsAppeared)
            {
                return;
            }
            IsAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public Task DisplayAlert(string title, string message, string cancel) => Dialogs.Show(title, message, cancel);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            await Dialogs.Show(title, message, cancel, accept) == accept;

        internal override IEnumerable<Element> ChildElements() => _toolbarItems.Concat(base.ChildElements());
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Of<ContentPage, View>(nameof(Content),
            changed: (p, o, n) => p.ContentChanged((View)o, (View)n));

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        void ContentChanged(View old, View content)
        {
            Release(old);
            Adopt(content);
        }

        internal override IEnumerable<Element> ChildElements() => base.ChildElements().Concat(Content == null ? Enumerable.Empty<Element>() : new Element[] { Content });
    }
}
