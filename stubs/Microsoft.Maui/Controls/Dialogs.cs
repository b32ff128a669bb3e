// Stand-in for MAUI Controls (not served here): alerts are answered by the host or a test.
namespace Microsoft.Maui.Controls
{
    public class Alert
    {
        public string Title { get; set; }

        public string Message { get; set; }

        // The choices in order: accept (if any), then cancel
        public string[] Buttons { get; set; }

        // The answer when nobody answers
        public string Cancel { get; set; }
    }

    public static class Dialogs
    {
        // The host or a test answers with one of the buttons' texts; unset, an alert takes its cancel button
        public static Func<Alert, Task<string>> Answerer { get; set; }

        public static List<Alert> Shown { get; } = new List<Alert>();

        // Raised as an alert shows (before it is answered)
        public static event Action<Alert> Showing;

        internal static async Task<string> Show(string title, string message, string cancel, string accept = null)
        {
            var alert = new Alert
            {
                Title = title,
                Message = message,
                Buttons = new[] { accept, cancel }.Where(b => b != null).ToArray(),
                Cancel = cancel
            };
            lock (Shown)
            {
                Shown.Add(alert);
            }
            Showing?.Invoke(alert);
            var answerer = Answerer;
            // No dialog shows here, unlike MAUI; with no answerer the cancel text comes back at
            // once.
            return answerer == null ? alert.Cancel : await answerer(alert);
        }
    }
}
