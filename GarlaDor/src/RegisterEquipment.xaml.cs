using Newtonsoft.Json;
using GarlaDor.Equipment;
using GarlaDor.Message;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GarlaDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterEquipment : CustomContentPage
    {
        EquipmentViewModel _eq;
        public RegisterEquipment(EquipmentViewModel eq)
        {
            InitializeComponent();

            _eq = eq;
            // The page binds State and Eq.RealMAC directly, so the given view model must expose
            // both.
            this.BindingContext = _eq;
        }

        private async void btnRegister_Clicked(object sender, EventArgs e)
        {
            // The button is disabled at once, so a repeated tap sends no second request and does
            // not pop the page twice.
            btnRegister.IsEnabled = false;
            await BackendService.RegisterEquipment(_eq.Eq.RealMAC.ToString(), tbDesc.Text);

            XFToast.LongMessage("Registration is sent and will be processed within a few days.");

            await this.Navigation.PopAsync();
        }
    }
}
