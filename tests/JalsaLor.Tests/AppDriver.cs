/*
 * Runs the real app in-process against a test server and lets tests drive it. The constructor
 * routes every dialog into a recorder, builds the app, points its settings at the server and
 * starts it. Tests then read pages and named views and run actions through AppHost, and poll
 * conditions with a ten-second limit.
 */
using JalsaLor.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Xunit;

namespace JalsaLor.Tests
{
    /// <summary>
    /// Starts the app as the program does (MauiProgram.CreateMauiApp, the window, the Shell) against the test server, and acts on its views
    /// </summary>
    public sealed class AppDriver
    {
        /// <summary>
        /// Alerts seen so far, in the order they came; the lock on this list also guards _answers.
        /// </summary>
        private readonly List<Alert> _alerts = new List<Alert>();
        private readonly Queue<string> _answers = new Queue<string>();

        public AppDriver(string serverUrl)
        {
            Dialogs.Answerer = alert =>
            {
                lock (_alerts)
                {
                    _alerts.Add(alert);
                    // Each alert takes the oldest queued answer, and with none queued it gets its
                    // last button: buttons Yes then No are answered No.
                    return Task.FromResult(_answers.Count > 0 ? _answers.Dequeue() : alert.Buttons.Last());
                }
            };
            App = MauiProgram.CreateMauiApp();
            AppHost.Invoke(() => App.Services.GetService(typeof(Application)));
            // Set before Start, so the app's first requests go to the test server.
            JalsaLor.Common.Common.Settings.InitSettings(serverUrl);
            AppHost.Start(App);
        }

        public MauiApp App { get; }

        public IReadOnlyList<Alert> Alerts
        {
            get
            {
                lock (_alerts)
                {
                    // Returns a copy, so a test can enumerate it while new alerts are added.
                    return _alerts.ToList();
                }
            }
        }

        public Page Page => AppHost.CurrentPage;

        /// <summary>
        /// The answer that the next alert gets (its button text)
        /// </summary>
        public void Answer(string button)
        {
            lock (_alerts)
            {
                _answers.Enqueue(button);
            }
        }

        public void WaitFor(Func<bool> condition)
        {
            Assert.True(AppHost.WaitUntil(condition, TimeSpan.FromSeconds(10)), "timed out");
        }

        public TPage WaitForPage<TPage>() where TPage : Page
        {
            WaitFor(() => AppHost.CurrentPage is TPage page && page.IsLoaded);
            return (TPage)AppHost.CurrentPage;
        }

        public T View<T>(string name) where T : Element
        {
            return AppHost.Invoke(() => Page.FindByName<T>(name));
        }

        public void Do(Action action)
        {
            AppHost.Invoke(action);
        }
    }
}
