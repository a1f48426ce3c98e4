/*
 * Code-behind for a compiled XAML payment page, where tapping pay only closes the modal page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GarlaDor.Payment.Yourpay
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class PaymentPage : ContentPage
	{
		public PaymentPage ()
		{
			InitializeComponent ();
		}

        void Handle_PayClicked(object sender, System.EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
