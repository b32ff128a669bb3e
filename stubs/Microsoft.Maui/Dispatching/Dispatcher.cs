// Stand-in for MAUI Core's dispatching (not served here): one UI thread runs posted work in order, with a
// SynchronizationContext so that awaits in the app come back to it; timers tick on the thread pool and post.
using System.Collections.Concurrent;

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        bool IsDispatchRequired { get; }

        bool Dispatch(Action action);

        bool DispatchDelayed(TimeSpan delay, Action action);

        IDispatcherTimer CreateTimer();
    }

    public interface IDispatcherTimer
    {
        TimeSpan Interval { get; set; }

        bool IsRepeating { get; set; }

        bool IsRunning { get; }

        event EventHandler Tick;

        void Start();

        void Stop();
    }

    public static class DispatcherExtensions
    {
        public static Task DispatchAsync(this IDispatcher dispatcher, Action action) =>
            dispatcher.DispatchAsync(() =>
            {
                action();
                return true;
            });

        public static Task<T> DispatchAsync<T>(this IDispatcher dispatcher, Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            dispatcher.Dispatch(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public static Task DispatchAsync(this IDispatcher dispatcher, Func<Task> func) =>
            dispatcher.DispatchAsync(async () =>
            {
                await func();
                return true;
            });

        public static Task<T> DispatchAsync<T>(this IDispatcher dispatcher, Func<Task<T>> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            dispatcher.Dispatch(async () =>
            {
                try
                {
                    done.SetResult(await func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }

    // The UI thread: started on first use, a background thread that runs posted work one at a time
    sealed class UiDispatcher : IDispatcher
    {
        public static UiDispatcher Instance { get; } = new UiDispatcher();

        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;
        int _busy;

        UiDispatcher()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == _thread;

        public bool IsDispatchRequired => !IsUiThread;

        // Nothing queued and nothing running
        public bool IsIdle => _queue.Count == 0 && Volatile.Read(ref _busy) == 0;

        public event Action<Exception> UnhandledException;

        /// <summary>
        /// Dispatch and DispatchDelayed always return true here; MAUI's dispatchers return false
        /// when the platform could not queue the work.
        /// </summary>
        public bool Dispatch(Action action)
        {
            Interlocked.Increment(ref _busy);
            _queue.Add(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    Interlocked.Decrement(ref _busy);
                }
            });
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default);
            return true;
        }

        public IDispatcherTimer CreateTimer() => new Timer(this);

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // MAUI would stop the app; the stand-in reports and goes on
                    if (UnhandledException != null)
                    {
                        UnhandledException(e);
                    }
                    else
                    {
                        Console.Error.WriteLine("Unhandled on the UI thread: " + e);
                    }
                }
            }
        }

        // Runs action on the UI thread and waits for it (inline when already there)
        public T Invoke<T>(Func<T> func)
        {
            if (IsUiThread)
            {
                return func();
            }
            return this.DispatchAsync(func).GetAwaiter().GetResult();
        }

        sealed class UiContext : SynchronizationContext
        {
            readonly UiDispatcher _dispatcher;

            public UiContext(UiDispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state) => _dispatcher.Dispatch(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _dispatcher.Invoke(() =>
            {
                d(state);
                return true;
            });

            public override SynchronizationContext CreateCopy() => this;
        }

        sealed class Timer : IDispatcherTimer
        {
            readonly UiDispatcher _dispatcher;
            System.Threading.Timer _timer;

            public Timer(UiDispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public TimeSpan Interval { get; set; }

            public bool IsRepeating { get; set; } = true;

            public bool IsRunning => _timer != null;

            public event EventHandler Tick;

            public void Start()
            {
                Stop();
                var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
                _timer = new System.Threading.Timer(_ => _dispatcher.Dispatch(OnTick), null, Interval, period);
            }

            void OnTick()
            {
                if (!IsRunning)
                {
                    return;
                }
                if (!IsRepeating)
                {
                    Stop();
                }
                Tick?.Invoke(this, EventArgs.Empty);
            }

            public void Stop()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
