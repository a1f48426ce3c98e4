/*
 * Shows a modal page whose web view loads product information in the current locale's language,
 * closes on a back-image tap or back press, and fits the web view to the page height.
 */
using System;
using Android.Util;
using TinyIoC;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarlaDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutApp : ContentPage
	{
        Locale lang = TinyIoCContainer.Current.Resolve<Locale>();
        bool SizeAdjusted = false;
        public AboutApp ()
		{
			InitializeComponent ();

            string hlang = lang.CurrLang;
            // Unlisted languages fall back to English.
            if (hlang != "en" && hlang != "da" && hlang != "nb" && hlang != "sv" && hlang != "de" && hlang != "fr" && hlang != "it")
                hlang = "en";
            browser.Source = String.Format("https://www.appinfo.example/app_texts/product_info_{0}.html", hlang);

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                Navigation.PopModalAsync(false);
            };
            imgBack.GestureRecognizers.Add(tap);
        }
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync(false);
            // Returning true stops the default back handling from also running.
            return true;
        }

        protected override void OnSizeAllocated(double Width, double Height)
        {
            base.OnSizeAllocated(Width, Height);
            // On iOS a page 800 high gives the web view 735; elsewhere 55 less, only while
            // SizeAdjusted is false.
            if (Device.RuntimePlatform == "iOS")
                browser.HeightRequest = Height - 65;
            else if (!SizeAdjusted) // Android
                browser.HeightRequest = Height - 55;
        }
    }
}
