/*
 * Settings page that shows the saved card's last four digits with a remove button, plus static
 * helpers that read and write the language and payment-provider choices. Card and payment values
 * live in Xamarin.Essentials Preferences under the keys declared here, while the language is read
 * from Application.Current.Properties. OnAppearing and the remove handler both call update_view so
 * the label and button match Preferences. The back image and the hardware back button both pop the
 * modal without animation.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TinyIoC;
using Xamarin.Essentials;
using GarlaDor.Payment;

namespace GarlaDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        public static readonly string DefaultLanguage = "deflang";
        public static readonly string DefaultPayment = "defpayment";
        public static readonly string CardEnding = "cardending";
        public static readonly string CardIssuerBin = "cardissuerbin";

        public static readonly string CardData = "carddata";
        private Locale lang = TinyIoCContainer.Current.Resolve<Locale>();


        public Settings()
        {
            InitializeComponent();


            var tg = new TapGestureRecognizer();
            tg.Tapped += (s, e) =>
             {
                 Navigation.PopModalAsync(false);
             };
            imgBack.GestureRecognizers.Add(tg);
        }


        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so only this PopModalAsync closes
            // the page.
            Navigation.PopModalAsync(false);
            return true;
        }

        public void update_view()
        {
            if (Preferences.ContainsKey(CardEnding) && Preferences.Get(CardEnding, "") != "")
            {
                // Shows only the last four characters; a stored "4242424242424242" displays as
                // "**** **** **** 4242".
                lblCardName.Text = "**** **** **** " + Preferences.Get(CardEnding, "").Substring(Preferences.Get(CardEnding, "").Length - 4);
                lblCardName.IsVisible = true;
                btnRmvCard.IsVisible = true;
                
            }
            else
            {

                lblCardName.IsVisible = false;
                btnRmvCard.IsVisible = false;
               
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            update_view();




        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }


        public static string GetLanguageSetting()
        {
            // "English" maps to "en-GB" and "Dansk" to "da-DK"; a missing key, a non-string value
            // or any other name yields null.
            if (Application.Current.Properties.ContainsKey(DefaultLanguage))
            {
                var val = Application.Current.Properties[DefaultLanguage] as string;
                switch (val)
                {
                    case "English":
                        return "en-GB";
                    case "Dansk":
                        return "da-DK";
                    default:
                        break;
                }
            }
            return null;
        }


        public static PaymentProvider GetPaymentMethod()
        {
            if (Preferences.ContainsKey(DefaultPayment))
            {
                var pv = Preferences.Get(DefaultPayment, "");
                if (!string.IsNullOrEmpty(pv))
                {
                    // The string is the enum name written by SetPaymentMethod; a name not in
                    // PaymentProvider makes Enum.Parse throw.
                    return (PaymentProvider)Enum.Parse(typeof(PaymentProvider), pv);
                }
                else
                {
                    return PaymentProvider.Undefined;
                }
            }
            return PaymentProvider.Undefined;
           
        }

        public static void SetPaymentMethod(PaymentProvider paymentProvider)
        {
            Preferences.Set(DefaultPayment, paymentProvider.ToString());
        }





        void Handle_RmvCardClicked(object sender, System.EventArgs e)
        {
            // With CardEnding removed, the following update_view hides the card label and the
            // remove button.
            Preferences.Remove(CardEnding);
            Preferences.Remove(CardIssuerBin);
            Preferences.Remove(CardData);
            update_view();
        }
    }
}
