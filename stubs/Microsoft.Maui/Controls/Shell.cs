// Stand-in for MAUI Controls (not served here): the Shell. Its items (TabBar, Tab, ShellContent) hold
// root pages made once from ContentTemplate; GoToAsync("//Route") switches root, GoToAsync("Route")
// pushes a page registered with Routing.RegisterRoute (made through the app's services), ".." pops;
// query parameters reach [QueryProperty] on the page and on its BindingContext.
using System.Reflection;

namespace Microsoft.Maui.Controls
{
    /// <summary>
    /// Routes, shell items and navigation are kept in memory, and each page change finishes before
    /// GoToAsync, PushAsync or PopAsync returns an already completed task; the animate and animated
    /// arguments are ignored, unlike MAUI, which animates the change and completes the task after
    /// it.
    /// </summary>
    public static class Routing
    {
        static readonly Dictionary<string, Type> _routes = new Dictionary<string, Type>();

        // Registering a route again replaces it (an app started twice in one process registers twice)
        public static void RegisterRoute(string route, Type type)
        {
            lock (_routes)
            {
                _routes[route] = type;
            }
        }

        internal static Type Find(string route)
        {
            lock (_routes)
            {
                return _routes.TryGetValue(route, out var type) ? type : null;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class QueryPropertyAttribute : Attribute
    {
        public QueryPropertyAttribute(string name, string queryId)
        {
            Name = name;
            QueryId = queryId;
        }

        public string Name { get; }

        public string QueryId { get; }
    }

    public class ShellNavigationState
    {
        public ShellNavigationState(string location)
        {
            Location = new Uri(location ?? string.Empty, UriKind.RelativeOrAbsolute);
        }

        public ShellNavigationState(Uri location)
        {
            Location = location;
        }

        public Uri Location { get; }

        public static implicit operator ShellNavigationState(string location) => new ShellNavigationState(location);

        public static implicit operator ShellNavigationState(Uri location) => new ShellNavigationState(location);

        public override string ToString() => Location.OriginalString;
    }

    public class BaseShellItem : Element
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Of<BaseShellItem, string>(nameof(Title));
        public static readonly BindableProperty IconProperty = BindableProperty.Of<BaseShellItem, ImageSource>(nameof(Icon));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public string Route { get; set; }
    }

    public class ShellContent : BaseShellItem
    {
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Of<ShellContent, DataTemplate>(nameof(ContentTemplate));

        Page _page;

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        // The root page, made on first use
        internal Page Page
        {
            get
            {
                if (_page == null)
                {
                    _page = ContentTemplate?.CreateContent() as Page;
                    Adopt(_page);
                }
                return _page;
            }
        }

        internal override IEnumerable<Element> ChildElements() => _page == null ? Enumerable.Empty<Element>() : new Element[] { _page };
    }

    [ContentProperty(nameof(Items))]
    public class ShellSection : BaseShellItem
    {
        readonly List<Page> _pushed = new List<Page>();

        public ShellSection()
        {
            Items = new ElementCollection<ShellContent>(this);
        }

        public IList<ShellContent> Items { get; }

        public ShellContent CurrentItem { get; set; }

        internal ShellContent Shown => CurrentItem ?? Items.FirstOrDefault();

        // The root page, then the pushed ones
        public IReadOnlyList<Page> Stack => new[] { Shown?.Page }.Where(p => p != null).Concat(_pushed).ToList();

        internal List<Page> Pushed => _pushed;

        internal override IEnumerable<Element> ChildElements() => Items.Cast<Element>().Concat(_pushed);

        public static implicit operator ShellSection(ShellContent content)
        {
            // The wrapping section's route is the content's route plus "_section", and the
            // wrapping item's route at 171 adds "_item", so FindRoot can match those names; MAUI
            // gives such wrappers generated implicit routes instead.
            var section = new ShellSection { Title = content.Title, Route = content.Route + "_section" };
            section.Items.Add(content);
            return section;
        }
    }

    public class Tab : ShellSection
    {
    }

    [ContentProperty(nameof(Items))]
    public class ShellItem : BaseShellItem
    {
        public ShellItem()
        {
            Items = new ElementCollection<ShellSection>(this);
        }

        public IList<ShellSection> Items { get; }

        public ShellSection CurrentItem { get; set; }

        internal ShellSection Shown => CurrentItem ?? Items.FirstOrDefault();

        internal override IEnumerable<Element> ChildElements() => Items;

        public static implicit operator ShellItem(ShellContent content) => (ShellSection)content;

        public static implicit operator ShellItem(ShellSection section)
        {
            var item = new ShellItem { Title = section.Title, Route = section.Route + "_item" };
            item.Items.Add(section);
            return item;
        }
    }

    public class TabBar : ShellItem
    {
    }

    [ContentProperty(nameof(Items))]
    public class Shell : Page
    {
        public static readonly BindableProperty NavBarIsVisibleProperty = BindableProperty.CreateAttached("NavBarIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty TabBarIsVisibleProperty = BindableProperty.CreateAttached("TabBarIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty FlyoutBehaviorProperty = BindableProperty.CreateAttached("FlyoutBehavior", typeof(FlyoutBehavior), typeof(Shell), FlyoutBehavior.Flyout);

        readonly ShellNavigation _navigation;
        bool _shown;

        public Shell()
        {
            Items = new ElementCollection<ShellItem>(this);
            _navigation = new ShellNavigation(this);
        }

        public static Shell Current => Application.Current?.MainPage as Shell;

        public IList<ShellItem> Items { get; }

        public ShellItem CurrentItem { get; set; }

        public FlyoutBehavior FlyoutBehavior
        {
            get => (FlyoutBehavior)GetValue(FlyoutBehaviorProperty);
            set => SetValue(FlyoutBehaviorProperty, value);
        }

        ShellSection Section => (CurrentItem ?? Items.FirstOrDefault())?.Shown;

        // The page shown: the top of the current tab's stack
        public Page CurrentPage => Section?.Stack.LastOrDefault();

        public ShellNavigationState CurrentState => new ShellNavigationState("//" + string.Join("/",
            new[] { Section?.Shown?.Route }.Concat(Section?.Pushed.Select(p => p.Route) ?? Enumerable.Empty<string>()).Where(r => r != null)));

        public override INavigation Navigation => _navigation;

        public static bool GetNavBarIsVisible(BindableObject obj) => (bool)obj.GetValue(NavBarIsVisibleProperty);

        public static void SetNavBarIsVisible(BindableObject obj, bool value) => obj.SetValue(NavBarIsVisibleProperty, value);

        public static bool GetTabBarIsVisible(BindableObject obj) => (bool)obj.GetValue(TabBarIsVisibleProperty);

        public static void SetTabBarIsVisible(BindableObject obj, bool value) => obj.SetValue(TabBarIsVisibleProperty, value);

        internal override IEnumerable<Element> ChildElements() => Items.Cast<Element>().Concat(base.ChildElements());

        // Opened in a window: the first item's page appears
        internal void Show()
        {
            CurrentItem ??= Items.FirstOrDefault();
            _shown = true;
            CurrentPage?.SendAppearing();
        }

        // Changes what is shown; the page hidden disappears, the page shown appears
        void Transition(IDictionary<string, object> query, Action change)
        {
            var old = _shown ? CurrentPage : null;
            change();
            var now = CurrentPage;
            if (query != null && now != null)
            {
                ApplyQuery(now, query);
            }
            if (!_shown || ReferenceEquals(old, now))
            {
                return;
            }
            old?.SendDisappearing();
            now?.SendAppearing();
        }

        public Task GoToAsync(ShellNavigationState state) => GoToAsync(state, true, null);

        public Task GoToAsync(ShellNavigationState state, bool animate) => GoToAsync(state, animate, null);

        public Task GoToAsync(ShellNavigationState state, IDictionary<string, object> parameters) => GoToAsync(state, true, parameters);

        public Task GoToAsync(ShellNavigationState state, bool animate, IDictionary<string, object> parameters)
        {
            string location = state.Location.OriginalString;
            var query = new Dictionary<string, object>();
            int mark = location.IndexOf('?');
            if (mark >= 0)
            {
                foreach (var pair in location.Substring(mark + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = pair.Split('=', 2);
                    query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
                }
                location = location.Substring(0, mark);
            }
            foreach (var parameter in parameters ?? new Dictionary<string, object>())
            {
                query[parameter.Key] = parameter.Value;
            }
            var segments = location.Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
            try
            {
                // every route is resolved first: an unknown one changes nothing
                var root = location.StartsWith("//", StringComparison.Ordinal) ? FindRoot(segments) : null;
                var types = segments.Select(s => s == ".." || s == "." ? null
                    : Routing.Find(s) ?? throw new ArgumentException($"unable to figure out route for: {s}", nameof(state))).ToList();
                Transition(query, () =>
                {
                    if (root != null)
                    {
                        ShowRoot(root);
                    }
                    for (int i = 0; i < segments.Count; i++)
                    {
                        if (segments[i] == "..")
                        {
                            Pop();
                        }
                        else if (types[i] != null)
                        {
                            var page = Maui.Hosting.MauiApp.Create(types[i]) as Page ?? throw new InvalidOperationException($"route {segments[i]} is no page");
                            page.Route = segments[i];
                            Push(page);
                        }
                    }
                });
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        // "//Route[/Child...]": the named item, tab or content; the segments used up leave the list
        ShellContent FindRoot(List<string> segments)
        {
            BaseShellItem found = null;
            while (segments.Count > 0)
            {
                var below = found == null ? Items.Cast<BaseShellItem>().SelectMany(Flatten) : Flatten(found).Skip(1);
                var match = below.FirstOrDefault(e => e.Route == segments[0]);
                if (match == null)
                {
                    break;
                }
                found = match;
                segments.RemoveAt(0);
            }
            return found switch
            {
                null => throw new ArgumentException($"unable to figure out route for: //{string.Join("/", segments)}"),
                ShellContent content => content,
                ShellSection section => section.Shown,
                _ => ((ShellItem)found).Shown.Shown
            };
        }

        static IEnumerable<BaseShellItem> Flatten(BaseShellItem item)
        {
            yield return item;
            var children = item switch
            {
                ShellItem shellItem => shellItem.Items.Cast<BaseShellItem>(),
                ShellSection section => section.Items.Cast<BaseShellItem>(),
                _ => Enumerable.Empty<BaseShellItem>()
            };
            foreach (var child in children.SelectMany(Flatten))
            {
                yield return child;
            }
        }

        // The content becomes current, its tab back to its root page
        void ShowRoot(ShellContent content)
        {
            var section = (ShellSection)content.Parent;
            var item = (ShellItem)section.Parent;
            section.CurrentItem = content;
            item.CurrentItem = section;
            CurrentItem = item;
            while (section.Pushed.Count > 0)
            {
                Pop();
            }
        }

        void Push(Page page)
        {
            Section.Pushed.Add(page);
            Section.Adopt(page);
        }

        Page Pop()
        {
            var pushed = Section?.Pushed;
            if (pushed == null || pushed.Count == 0)
            {
                return null;
            }
            var page = pushed[^1];
            pushed.RemoveAt(pushed.Count - 1);
            Section.Release(page);
            return page;
        }

        // The back button: the top page is popped; false at a tab's root
        internal bool GoBack()
        {
            if (Section == null || Section.Pushed.Count == 0)
            {
                return false;
            }
            Transition(null, () => Pop());
            return true;
        }

        /// <summary>
        /// Only [QueryProperty] attributes receive the query here; MAUI also passes it to
        /// ApplyQueryAttributes on a page or BindingContext that implements IQueryAttributable.
        /// </summary>
        static void ApplyQuery(Page page, IDictionary<string, object> query)
        {
            foreach (var target in new[] { page, page.BindingContext }.Where(t => t != null).Distinct())
            {
                foreach (var attribute in target.GetType().GetCustomAttributes<QueryPropertyAttribute>(true))
                {
                    if (!query.TryGetValue(attribute.QueryId, out object value))
                    {
                        continue;
                    }
                    var property = target.GetType().GetProperty(attribute.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (property?.CanWrite == true && TypeConversion.TryConvert(value, property.PropertyType, out object converted))
                    {
                        property.SetValue(target, converted);
                    }
                }
            }
        }

        sealed class ShellNavigation : INavigation
        {
            readonly Shell _shell;

            public ShellNavigation(Shell shell)
            {
                _shell = shell;
            }

            public IReadOnlyList<Page> NavigationStack => _shell.Section?.Stack ?? Array.Empty<Page>();

            public Task PushAsync(Page page) => PushAsync(page, true);

            public Task PushAsync(Page page, bool animated)
            {
                _shell.Transition(null, () => _shell.Push(page));
                return Task.CompletedTask;
            }

            public Task<Page> PopAsync() => PopAsync(true);

            public Task<Page> PopAsync(bool animated)
            {
                Page popped = null;
                _shell.Transition(null, () => popped = _shell.Pop());
                return Task.FromResult(popped);
            }
        }
    }
}
