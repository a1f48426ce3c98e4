/*
 * Shows a payment confirmation page with the equipment price and lets the caller await the user's
 * answer. ShowModal pushes the page, then waits on a background thread for the wait handle, which
 * the OK handler or back-button override signals after setting the result flag; it then pops the
 * page and returns that flag.
 */
using GarlaDor.Equipment;
using System;
using System.Threading.Tasks;
using TinyIoC;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarlaDor.Payment.Yourpay
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmPay : CustomContentPage
    {
        public delegate void ClosingDelegate();
        private bool _dialogOk;
        Locale lang = TinyIoCContainer.Current.Resolve<Locale>();

        public ConfirmPay(Equipment.Equipment eq, string orderid)
        {
            InitializeComponent();
            
            if (EnableBackButtonOverride)
            {
                CustomBackButtonAction = async () =>
                {
                    _dialogOk = false;
                    waitHandle.Set();
                };
            }
            // N2 gives two decimals with culture grouping, so a Price of 1234.5 shows as 1,234.50
            // in an English culture.
            lblMessage.Text = " " + eq.Price.ToString("N2") + " " + eq.Currency;
        }
        public string CardEnding
        {
            set { lblCardNo.Text = value; }
        }

        public async Task<bool> ShowModal(Application app)
        {
            await app.MainPage.Navigation.PushAsync(this);
            // Waiting inside Task.Run keeps the UI thread free, so the click handlers that release
            // the wait can still run.
            await Task.Run(() => waitHandle.WaitOne());
            await app.MainPage.Navigation.PopAsync();
            Parent = null;

            return _dialogOk;
        }

        System.Threading.EventWaitHandle waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _dialogOk = false;
        }

        async void Handle_OkClicked(object sender, System.EventArgs e)
        {
            // The flag is set before signalling so ShowModal reads true when it resumes.
            _dialogOk = true;
            waitHandle.Set();
        }
    }
}
