// Stand-in for MAUI Controls (not served here): pages and the Shell.
namespace Microsoft.Maui.Controls
{
    public class Page
    {
        public async Task DisplayAlert(string title, string message, string cancel)
        {
            await Dialogs.Show(title, message, cancel);
        }

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return await Dialogs.Show(title, message, accept, cancel) == accept;
        }
    }

    public class Shell : Page
    {
        public static Shell Current { get; set; } = new Shell();

        public Task GoToAsync(string route)
        {
            return GoToAsync(route, true, null);
        }

        public virtual Task GoToAsync(string route, IDictionary<string, object> parameters)
        {
            return GoToAsync(route, true, parameters);
        }

        public virtual Task GoToAsync(string route, bool animate, IDictionary<string, object> parameters)
        {
            return Task.CompletedTask;
        }
    }
}
