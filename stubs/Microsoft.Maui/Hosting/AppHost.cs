// Stand-in for the MAUI platform start-up (not served here): what a console host or a test calls to run
// the app on the UI thread, act on it and wait for it.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Hosting
{
    public static class AppHost
    {
        // Starts the app: on the UI thread, the Application comes from the app's services, CreateWindow(null)
        // makes its window (Application.Windows[0]), the window's page is shown: for a Shell, its first item's
        // page is made and gets Appearing and Loaded. Returns once that (synchronous part) has run.
        public static Application Start(MauiApp app)
        {
            UseUiThread();
            MauiApp.Current = app;
            return Invoke(() =>
            {
                var application = app.Services.GetRequiredService<Application>();
                var window = application.OpenWindow();
                if (window.Page is Shell shell)
                {
                    shell.Show();
                }
                else
                {
                    window.Page?.SendAppearing();
                }
                return application;
            });
        }

        // MainThread runs on the UI thread: BeginInvokeOnMainThread posts to it
        internal static void UseUiThread()
        {
            MainThread.SetCustomImplementation(() => UiDispatcher.Instance.IsUiThread, action => UiDispatcher.Instance.Dispatch(action));
        }

        // Runs on the UI thread and waits (exceptions come back to the caller)
        public static void Invoke(Action action) => Invoke(() =>
        {
            action();
            return true;
        });

        public static T Invoke<T>(Func<T> func) => UiDispatcher.Instance.Invoke(func);

        // The page shown now (the Shell's current page, a modal page on top)
        public static Page CurrentPage => Invoke(() => Shell.Current?.CurrentPage ?? Application.Current?.MainPage);

        // The back button: the page may handle it, else the top page is popped; false when there is nothing to go back to
        public static bool GoBack() => Invoke(() => Shell.Current?.GoBack() ?? false);

        // Waits until the UI thread has nothing queued and nothing running (work awaiting the network is not counted)
        public static bool WaitForIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            int quiet = 0;
            while (DateTime.UtcNow < end)
            {
                quiet = UiDispatcher.Instance.IsIdle ? quiet + 1 : 0;
                if (quiet >= 3)
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }

        // Waits until condition (checked on the UI thread) holds
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < end)
            {
                if (Invoke(condition))
                {
                    return true;
                }
                Thread.Sleep(20);
            }
            return Invoke(condition);
        }

        // Exceptions that escape work on the UI thread (async void handlers included); unset, they go to stderr
        public static event Action<Exception> UnhandledException
        {
            add => UiDispatcher.Instance.UnhandledException += value;
            remove => UiDispatcher.Instance.UnhandledException -= value;
        }
    }
}
