using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace GarlaDor.Resources
{
    /// <summary>
    /// Alert popup of the app: a popup page on the Rg.Plugins.Popup stack showing a TextInputView;
    /// its OK strip closes it.
    /// </summary>
    public class InputAlertDialogBase : PopupPage
    {
        private readonly TaskCompletionSource<bool> _closed = new TaskCompletionSource<bool>();

        public InputAlertDialogBase(string title, string message) : this(new TextInputView(title, message))
        {
        }

        public InputAlertDialogBase(string title, string message, string linkText, string linkUrl)
            : this(new TextInputView(title, message, linkText, linkUrl))
        {
        }

        private InputAlertDialogBase(TextInputView view)
        {
            view.CloseButtonEventHandler = async (s, e) => await PopupNavigation.Instance.RemovePageAsync(this);
            Content = view;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _closed.TrySetResult(true);
        }

        /// <summary>
        /// Pushes the popup on the UI thread (callers may be on any thread); the task completes
        /// when it is closed.
        /// </summary>
        public Task ShowPopup()
        {
            Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.PushAsync(this));
            return _closed.Task;
        }
    }
}
