// Stand-in for MAUI Controls (not served here): the application and its window. AppHost.Start creates
// the Application from the app's services, asks it for its window and shows the window's page.
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Controls
{
    public class Window : Element
    {
        Page _page;

        public Window()
        {
        }

        public Window(Page page)
        {
            Page = page;
        }

        public Page Page
        {
            get => _page;
            set
            {
                Release(_page);
                _page = value;
                Adopt(value);
            }
        }

        public double Width { get; set; } = -1;

        public double Height { get; set; } = -1;

        public double X { get; set; }

        public double Y { get; set; }

        internal override IEnumerable<Element> ChildElements() => _page == null ? Enumerable.Empty<Element>() : new Element[] { _page };
    }

    public class Application : Element
    {
        readonly List<Window> _windows = new List<Window>();
        Page _mainPage;
        ResourceDictionary _resources;
        AppTheme _userAppTheme;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                _mainPage = value;
                if (_windows.Count > 0)
                {
                    _windows[0].Page = value;
                }
            }
        }

        public ResourceDictionary Resources
        {
            get => _resources ??= new ResourceDictionary();
            set => _resources = value;
        }

        public IReadOnlyList<Window> Windows => _windows;

        public AppTheme UserAppTheme
        {
            get => _userAppTheme;
            set
            {
                _userAppTheme = value;
                OnPropertyChanged();
            }
        }

        public AppTheme RequestedTheme => UserAppTheme != AppTheme.Unspecified ? UserAppTheme : AppInfo.Current?.RequestedTheme ?? AppTheme.Light;

        protected virtual Window CreateWindow(IActivationState activationState) => new Window(MainPage);

        // Called by AppHost: the window made by CreateWindow joins Windows
        internal Window OpenWindow()
        {
            // The activation state is always null here, whereas MAUI passes the platform's
            // activation state to CreateWindow, so an override that reads it gets nothing.
            var window = CreateWindow(null);
            if (window.Page == null)
            {
                window.Page = MainPage;
            }
            _windows.Add(window);
            Adopt(window);
            return window;
        }

        internal override IEnumerable<Element> ChildElements() => _windows;
    }
}
