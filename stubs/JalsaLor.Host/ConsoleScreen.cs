// The console host (not part of the app): shows the page as text, numbers what can be acted on, and
// turns typed commands into taps, typing, picks and checks on the app's own views.
using System.Collections;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using OneSignalSDK.DotNet;
using OneSignalSDK.DotNet.Core.Notifications;

namespace JalsaLor.Host
{
    /// <summary>
    /// Run loops: Settle waits for five idle checks in a row or a pending alert, then, if no alert
    /// is pending, Show runs through AppHost.Invoke to print the open popup or else the page,
    /// refilling _targets so that command numbers index the latest print. Each typed line goes
    /// first to Answer, which completes the task Ask handed out, mapping a button number in range
    /// to that button's text; otherwise Do runs through AppHost.Invoke and applies the command to
    /// the numbered element. A failing command prints "!" and its message and the loop goes on; end
    /// of input or "quit" stops it.
    /// </summary>
    public class ConsoleScreen
    {
        private const string Help = "commands: tap N | type N TEXT | pick N CHOICE | check N | date N YYYY-MM-DD | time N HH:MM | "
            + "swipe left|right | scroll top|bottom | refresh | back | outside | goto ROUTE | notify EVENTID | (empty line) show | help | quit";

        private readonly TextReader _in;
        private readonly TextWriter _out;
        private readonly List<Element> _targets = new List<Element>();
        private readonly object _lock = new object();
        private Alert _alert;
        private TaskCompletionSource<string> _answer;

        public ConsoleScreen(TextReader input, TextWriter output)
        {
            _in = input;
            _out = output;
        }

        // Dialogs.Answerer: the alert shows at once and waits for the next typed line
        public Task<string> Ask(Alert alert)
        {
            lock (_lock)
            {
                _alert = alert;
                _answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                _out.WriteLine();
                _out.WriteLine("ALERT " + alert.Title + ": " + alert.Message);
                for (int i = 0; i < alert.Buttons.Length; i++)
                {
                    _out.WriteLine($"  [{i + 1}] {alert.Buttons[i]}");
                }
                _out.Write("> ");
                return _answer.Task;
            }
        }

        public void Run()
        {
            _out.WriteLine(Help);
            while (true)
            {
                Settle();
                if (_alert == null)
                {
                    AppHost.Invoke(Show);
                    _out.Write("> ");
                }
                string line = _in.ReadLine();
                if (line == null || line.Trim() == "quit")
                {
                    return;
                }
                _out.WriteLine(line);
                try
                {
                    if (!Answer(line))
                    {
                        AppHost.Invoke(() => Do(line.Trim()));
                    }
                }
                catch (Exception ex)
                {
                    _out.WriteLine("! " + ex.Message);
                }
            }
        }

        // Waits until the app is quiet: nothing queued for a while, or an alert waiting
        private void Settle()
        {
            for (int quiet = 0; quiet < 5 && _alert == null;)
            {
                quiet = AppHost.WaitForIdle(TimeSpan.FromSeconds(10)) ? quiet + 1 : 0;
                Thread.Sleep(100);
            }
        }

        private bool Answer(string line)
        {
            lock (_lock)
            {
                if (_alert == null)
                {
                    return false;
                }
                string answer = line.Trim();
                if (int.TryParse(answer, out int number) && number >= 1 && number <= _alert.Buttons.Length)
                {
                    answer = _alert.Buttons[number - 1];
                }
                _alert = null;
                _answer.SetResult(answer);
                return true;
            }
        }

        private void Show()
        {
            _targets.Clear();
            Page page = AppHost.CurrentPage;
            if (page == null)
            {
                _out.WriteLine("(no page)");
                return;
            }
            _out.WriteLine();
            _out.WriteLine("== " + (page.Title ?? page.GetType().Name) + " ==   (" + page.GetType().Name + ")");
            var toolbar = page.ToolbarItems.Where(t => t.IsEnabled).ToList();
            if (toolbar.Count > 0)
            {
                _out.WriteLine("toolbar: " + string.Join("  ", toolbar.Select(t => Number(t) + " " + t.Text)));
            }
            Popup popup = Popup.Open.LastOrDefault();
            if (popup != null)
            {
                _targets.Clear();
                _out.WriteLine("-- popup " + popup.GetType().Name + " --");
                Render(popup.Content, 1);
                return;
            }
            Render(page, 0);
        }

        private string Number(Element element)
        {
            _targets.Add(element);
            return "[" + _targets.Count + "]";
        }

        private void Line(int depth, string text)
        {
            _out.WriteLine(new string(' ', depth * 2) + text);
        }

        private void Render(Element element, int depth)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible))
            {
                return;
            }
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                Line(depth, Number(view) + " (tap)");
            }
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrWhiteSpace(label.Text))
                    {
                        Line(depth, label.Text);
                    }
                    return;
                case Button button:
                    Line(depth, Number(button) + " <" + button.Text + ">" + (button.IsEnabled ? string.Empty : " (disabled)"));
                    return;
                case ImageButton imageButton:
                    Line(depth, Number(imageButton) + " <" + ((imageButton.Source as FileImageSource)?.File ?? "image") + ">");
                    return;
                case InputView input:
                    Line(depth, Number(input) + " " + input.GetType().Name + " [" + input.Placeholder + "]: " + (input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text));
                    return;
                case Picker picker:
                    var choices = picker.Choices.Cast<object>().Select(picker.DisplayTextOf);
                    Line(depth, Number(picker) + " Picker " + picker.Title + ": " + picker.DisplayTextOf(picker.SelectedItem) + "   { " + string.Join(" | ", choices) + " }");
                    return;
                case CheckBox checkBox:
                    Line(depth, Number(checkBox) + " [" + (checkBox.IsChecked ? "x" : " ") + "]" + (checkBox.IsEnabled ? string.Empty : " (locked)"));
                    return;
                case Switch toggle:
                    Line(depth, Number(toggle) + " switch " + (toggle.IsToggled ? "on" : "off"));
                    return;
                case RadioButton radio:
                    Line(depth, Number(radio) + " (" + (radio.IsChecked ? "o" : " ") + ") " + radio.Content);
                    return;
                case DatePicker datePicker:
                    Line(depth, Number(datePicker) + " date " + datePicker.Date.ToString("yyyy-MM-dd"));
                    return;
                case TimePicker timePicker:
                    Line(depth, Number(timePicker) + " time " + timePicker.Time.ToString(@"hh\:mm"));
                    return;
                case ListView listView:
                    RenderItems(listView.ItemViews, listView.ItemsSource, depth, item => Number(listView) + " item " + item);
                    return;
                case ItemsView itemsView:
                    RenderItems(itemsView.ItemViews, itemsView.ItemsSource, depth, null);
                    return;
            }
            foreach (Element child in element.LogicalChildren)
            {
                if (child is View)
                {
                    Render(child, depth + 1);
                }
            }
        }

        private void RenderItems(IReadOnlyList<Element> views, IEnumerable source, int depth, Func<int, string> header)
        {
            int count = 0;
            foreach (Element itemView in views)
            {
                count++;
                Line(depth, header != null ? header(count) : "- item " + count);
                if (header != null)
                {
                    _itemOf[_targets.Count] = itemView.BindingContext;
                }
                Render(itemView is ViewCell cell ? cell.View : itemView, depth + 1);
            }
            if (count == 0)
            {
                Line(depth, "(no items)");
            }
        }

        private readonly Dictionary<int, object> _itemOf = new Dictionary<int, object>();

        private Element Target(string number)
        {
            int index = int.Parse(number);
            if (index < 1 || index > _targets.Count)
            {
                throw new ArgumentException("no [" + number + "] on the page");
            }
            return _targets[index - 1];
        }

        private void Do(string line)
        {
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            string rest = words.Length > 2 ? words[2] : string.Empty;
            switch (words[0])
            {
                case "help":
                    _out.WriteLine(Help);
                    break;
                case "tap":
                    Tap(Target(words[1]), int.Parse(words[1]));
                    break;
                case "type":
                    ((InputView)Target(words[1])).Text = rest;
                    break;
                case "pick":
                    Pick((Picker)Target(words[1]), rest);
                    break;
                case "check":
                    Check(Target(words[1]));
                    break;
                case "date":
                    ((DatePicker)Target(words[1])).Date = DateTime.Parse(rest);
                    break;
                case "time":
                    ((TimePicker)Target(words[1])).Time = TimeSpan.Parse(rest);
                    break;
                case "swipe":
                    Swipe(words[1] == "left" ? SwipeDirection.Left : SwipeDirection.Right);
                    break;
                case "scroll":
                    AppHost.CurrentPage.Descendants().OfType<ScrollView>().First().SendScrolled(0, words[1] == "top" ? 0 : 100000);
                    break;
                case "refresh":
                    AppHost.CurrentPage.Descendants().OfType<RefreshView>().First().SendRefresh();
                    break;
                case "back":
                    if (Popup.Open.Count > 0 || !AppHost.GoBack())
                    {
                        _out.WriteLine("(nothing to go back to)");
                    }
                    break;
                case "outside":
                    Popup.Open.LastOrDefault()?.DismissByTappingOutside();
                    break;
                case "goto":
                    _ = Shell.Current.GoToAsync(words[1]);
                    break;
                case "notify":
                    var notification = new Notification { Title = "JalsaLor", Body = "Event " + words[1] };
                    notification.AdditionalData["UnitEvent"] = words[1];
                    OneSignal.Notifications.Receive(notification, true);
                    break;
                default:
                    _out.WriteLine(Help);
                    break;
            }
        }

        private void Tap(Element target, int number)
        {
            switch (target)
            {
                case Button button:
                    button.SendClicked();
                    break;
                case ImageButton imageButton:
                    imageButton.SendClicked();
                    break;
                case ToolbarItem toolbarItem:
                    toolbarItem.Activate();
                    break;
                case ListView listView:
                    listView.SendItemTapped(_itemOf[number]);
                    break;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    {
                        tap.SendTapped(view);
                    }
                    break;
                default:
                    Check(target);
                    break;
            }
        }

        private static void Check(Element target)
        {
            switch (target)
            {
                case CheckBox checkBox:
                    checkBox.IsChecked = !checkBox.IsChecked;
                    break;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case RadioButton radio:
                    radio.IsChecked = true;
                    break;
                default:
                    throw new ArgumentException("that is not something to check");
            }
        }

        private static void Pick(Picker picker, string choice)
        {
            var choices = picker.Choices.Cast<object>().ToList();
            int index = choices.FindIndex(c => string.Equals(picker.DisplayTextOf(c), choice, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && int.TryParse(choice, out int number))
            {
                index = number - 1;
            }
            if (index < 0 || index >= choices.Count)
            {
                throw new ArgumentException("no such choice: " + choice);
            }
            picker.SelectedIndex = index;
        }

        private static void Swipe(SwipeDirection direction)
        {
            foreach (View view in AppHost.CurrentPage.Descendants().OfType<View>())
            {
                var swipe = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().FirstOrDefault(s => s.Direction.HasFlag(direction));
                if (swipe != null)
                {
                    swipe.SendSwiped(view, direction);
                    return;
                }
            }
            throw new ArgumentException("nothing here swipes " + direction.ToString().ToLower());
        }
    }
}
