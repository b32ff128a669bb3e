// Stand-in for MAUI Controls (not served here): alerts, action sheets and prompts are answered by the host or a test.
namespace Microsoft.Maui.Controls
{
    public class Alert
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string[] Buttons { get; set; }
    }

    public static class Dialogs
    {
        // The host or a test answers with one of the buttons' texts; unanswered, an alert takes its last button (cancel)
        public static Func<Alert, Task<string>> Answerer { get; set; }

        public static List<Alert> Shown { get; } = new List<Alert>();

        public static async Task<string> Show(string title, string message, params string[] buttons)
        {
            var alert = new Alert { Title = title, Message = message, Buttons = buttons.Where(b => b != null).ToArray() };
            lock (Shown)
            {
                Shown.Add(alert);
            }
            if (Answerer != null)
            {
                return await Answerer(alert);
            }
            return alert.Buttons.LastOrDefault();
        }
    }
}
