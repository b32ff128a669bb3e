// Stand-in for OneSignalSDK.DotNet (not served here): no push service is reached. It records what the app
// tells it (Initialize, Login, tags), reports no notification permission, and lets the host raise a
// notification's WillDisplay and Clicked events.
using OneSignalSDK.DotNet.Core;
using OneSignalSDK.DotNet.Core.Debug;
using OneSignalSDK.DotNet.Core.Notifications;

namespace OneSignalSDK.DotNet
{
    /// <summary>
    /// OneSignal holds one debug, user and notifications manager each, created when the type loads,
    /// so tags added through User and handlers attached to Notifications last for the process.
    /// Initialize and Login only overwrite the stored AppId and ExternalId, with no check on null,
    /// empty or repeated values.
    /// </summary>
    public static class OneSignal
    {
        public static string AppId { get; private set; }
        public static string ExternalId { get; private set; }
        public static IDebugManager Debug { get; } = new DebugManager();
        public static IUserManager User { get; } = new UserManager();
        public static INotificationsManager Notifications { get; } = new NotificationsManager();

        public static void Initialize(string appId)
        {
            AppId = appId;
        }

        public static void Login(string externalId)
        {
            ExternalId = externalId;
        }
    }
}

namespace OneSignalSDK.DotNet.Core.Debug
{
    public enum LogLevel
    {
        NONE, FATAL, ERROR, WARN, INFO, DEBUG, VERBOSE
    }
}

namespace OneSignalSDK.DotNet.Core
{
    public interface IDebugManager
    {
        LogLevel LogLevel { get; set; }
    }

    public interface IUserManager
    {
        IReadOnlyDictionary<string, string> Tags { get; }
        void AddTag(string key, string value);
    }

    public interface INotificationsManager
    {
        bool Permission { get; }
        event EventHandler<NotificationClickedEventArgs> Clicked;
        event EventHandler<NotificationWillDisplayEventArgs> WillDisplay;
        // raised by the host in place of the push service
        void Receive(Notification notification, bool clicked);
    }

    class DebugManager : IDebugManager
    {
        public LogLevel LogLevel { get; set; }
    }

    class UserManager : IUserManager
    {
        readonly Dictionary<string, string> _tags = new Dictionary<string, string>();

        public IReadOnlyDictionary<string, string> Tags => _tags;

        public void AddTag(string key, string value)
        {
            _tags[key] = value;
        }
    }

    class NotificationsManager : INotificationsManager
    {
        public bool Permission => false;

        public event EventHandler<NotificationClickedEventArgs> Clicked;

        public event EventHandler<NotificationWillDisplayEventArgs> WillDisplay;

        public void Receive(Notification notification, bool clicked)
        {
            if (clicked)
            {
                Clicked?.Invoke(this, new NotificationClickedEventArgs(notification));
            }
            else
            {
                WillDisplay?.Invoke(this, new NotificationWillDisplayEventArgs(notification));
            }
        }
    }
}

namespace OneSignalSDK.DotNet.Core.Notifications
{
    public class Notification
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public IDictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
    }

    public class NotificationClickedEventArgs : EventArgs
    {
        public NotificationClickedEventArgs(Notification notification)
        {
            Notification = notification;
        }

        public Notification Notification { get; }
    }

    public class NotificationWillDisplayEventArgs : EventArgs
    {
        public NotificationWillDisplayEventArgs(Notification notification)
        {
            Notification = notification;
        }

        public Notification Notification { get; }
    }
}
