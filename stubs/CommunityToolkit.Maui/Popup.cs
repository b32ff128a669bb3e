// Stand-in for CommunityToolkit.Maui (not served here): popups. ShowPopupAsync puts the popup on
// Popup.Open, where the host shows it and acts on its content, and completes when the popup closes.
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : Element
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup),
            propertyChanged: (bindable, oldValue, newValue) => ((Popup)bindable).ContentChanged((View)oldValue, (View)newValue));

        private TaskCompletionSource<object> _closed;

        // the popups shown now, the newest last
        public static List<Popup> Open { get; } = new List<Popup>();

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public Size Size { get; set; }

        public Color Color { get; set; }

        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

        public object ResultWhenUserTapsOutsideOfPopup { get; set; }

        public event EventHandler<PopupOpenedEventArgs> Opened;

        public event EventHandler<PopupClosedEventArgs> Closed;

        private void ContentChanged(View oldContent, View content)
        {
            Release(oldContent);
            Adopt(content);
        }

        internal override IEnumerable<Element> ChildElements() => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };

        internal Task<object> Show(Page page)
        {
            _closed = new TaskCompletionSource<object>();
            Parent = page;
            Open.Add(this);
            Opened?.Invoke(this, new PopupOpenedEventArgs());
            return _closed.Task;
        }

        public void Close(object result = null)
        {
            Finish(result, false);
        }

        public Task CloseAsync(object result = null, CancellationToken token = default)
        {
            Finish(result, false);
            return Task.CompletedTask;
        }

        // what a tap outside does: closes with ResultWhenUserTapsOutsideOfPopup where the popup allows it
        public bool DismissByTappingOutside()
        {
            if (!CanBeDismissedByTappingOutsideOfPopup)
            {
                return false;
            }
            Finish(ResultWhenUserTapsOutsideOfPopup, true);
            return true;
        }

        private void Finish(object result, bool tappedOutside)
        {
            if (!Open.Remove(this))
            {
                return;
            }
            Closed?.Invoke(this, new PopupClosedEventArgs(result, tappedOutside));
            _closed?.TrySetResult(result);
        }
    }

    public class PopupOpenedEventArgs : EventArgs
    {
    }

    public class PopupClosedEventArgs : EventArgs
    {
        public PopupClosedEventArgs(object result, bool wasDismissedByTappingOutsideOfPopup)
        {
            Result = result;
            WasDismissedByTappingOutsideOfPopup = wasDismissedByTappingOutsideOfPopup;
        }

        public object Result { get; }

        public bool WasDismissedByTappingOutsideOfPopup { get; }
    }

    public static class PopupExtensions
    {
        /// <summary>
        /// The token is ignored here, so cancelling it neither closes the popup nor ends the
        /// returned task, unlike the toolkit, where the token can cancel the wait.
        /// </summary>
        public static Task<object> ShowPopupAsync(this Page page, Popup popup, CancellationToken token = default)
        {
            return popup.Show(page);
        }

        public static void ShowPopup(this Page page, Popup popup)
        {
            _ = popup.Show(page);
        }
    }
}
