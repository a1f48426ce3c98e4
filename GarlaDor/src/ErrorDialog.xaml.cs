/*
 * Shows localized error text for an equipment fault on a Xamarin.Forms page. The constructor
 * stores the code, builds the XAML controls, then fills the labels. The back button is swallowed,
 * so the dialog can only be left through its two buttons.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarlaDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorDialog : ContentPage
    {
        private ErrorCodes _code;
        private Equipment.Equipment _eq;
        private Locale lang = TinyIoC.TinyIoCContainer.Current.Resolve<Locale>();

        public ErrorDialog(Equipment.Equipment eq, ErrorCodes code)
        {
            _eq = eq;
            _code = code;
            InitializeComponent();
            // Must follow InitializeComponent, because the labels it writes are created there.
            PresentErrorMessage();
        }

        private void PresentErrorMessage()
        {
            // Any other code leaves both labels as the XAML defines them.
            if(_code == ErrorCodes.NotStarted)
            {
                lblError1.Text = lang.Native("EquipmentNotStarted");
                lblError2.Text = lang.Native("ConnectionLostMoneySaved");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true marks the press as handled, so the page stays open.
            return true;
        }

        private async void btnSubmit_Clicked(object sender, System.EventArgs eventArgs)
        {
            await Navigation.PopAsync();
        }

        private async void btnCancel_Clicked(object sender, System.EventArgs eventArgs)
        {
            // Cancel leaves the whole stack back to the root page, whereas submit pops just this
            // page.
            await Navigation.PopToRootAsync();
        }
    }
}
