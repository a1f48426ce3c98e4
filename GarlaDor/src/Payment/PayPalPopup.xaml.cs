/*
 * Shows a checkout web page on the app's navigation stack and makes an awaiting caller wait until
 * the user approves, cancels or goes back. The navigation handler and the back-button action both
 * set the result flag and then signal the wait handle, and ShowModal waits for that signal before
 * it pops the page and returns the flag.
 */
using GarlaDor.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarlaDor.Payment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayPalPopup : CustomContentPage
    {
        bool _dialogOk;
        /// <summary>
        /// With AutoReset, each Set releases one WaitOne, and a Set made before the wait is held
        /// until a wait takes it.
        /// </summary>
        readonly System.Threading.EventWaitHandle waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);
        bool SizeAdjusted;
        public PayPalPopup(string checkoutURL , string approvedURL , string cancelledURL)
        {
            InitializeComponent();
            if (this.EnableBackButtonOverride)
                this.CustomBackButtonAction = () => { _dialogOk = false; waitHandle.Set(); };

            webView.Source = checkoutURL;
            webView.Navigating += (sender, e) =>
            {
                // Only the first approvedURL.Length characters are compared, so a URL that adds
                // query parameters after the approved prefix still counts as approved.
                if (String.Compare(e.Url, 0, approvedURL, 0, approvedURL.Length) == 0)
                {
                    _dialogOk = true;
                    waitHandle.Set();
                }
                if (String.Compare(e.Url, 0, cancelledURL, 0, cancelledURL.Length) == 0)
                {
                    _dialogOk = false;
                    waitHandle.Set();
                }
            };

        }
        public async Task<bool> ShowModal(Application app)
        {           
            await app.MainPage.Navigation.PushAsync(this);            
            // Blocking on a thread-pool thread keeps the UI thread free to run the web view.
            await Task.Run(() =>  waitHandle.WaitOne());
            await Navigation.PopAsync();
            Parent = null;
            return _dialogOk;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _dialogOk = false;
        }

        protected override void OnSizeAllocated(double Width, double Height)
        {
            base.OnSizeAllocated(Width, Height);
            // Only the first size allocation is checked, so the layout is hidden at most once.
            if (!SizeAdjusted)
            {
                SizeAdjusted = true;
                if (Height < 600)
                    layoutBluetooth.IsVisible = false;
            }
        }
    }

}
