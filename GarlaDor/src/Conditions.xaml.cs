/*
 * Shows a modal page whose web view loads a conditions text in the user's language, falling back
 * to English for unsupported language codes, and displays the app version. Tapping the back image
 * or pressing the hardware back button pops the modal without animation. Each size allocation
 * resizes the web view to the page height minus a platform-specific margin.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Rg.Plugins.Popup.Services;
using Plugin.DeviceInfo;
using Newtonsoft.Json;
using TinyIoC;
using Version.Plugin;

namespace GarlaDor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Conditions : ContentPage
	{
        Locale lang = TinyIoCContainer.Current.Resolve<Locale>();

		bool SizeAdjusted = false;

		public Conditions ()
		{
			InitializeComponent ();

			string loc = lang.CurrLang;
			string[] langs = { "en", "da", "nb", "sv", "de", "fr", "it" };
			// A code missing from the list, such as "es", makes IndexOf return -1 and is replaced
			// by "en".
			if (Array.IndexOf(langs, loc) < 0) loc = "en"; // English as default

			// Slevbetingelser
			browser.Source = string.Format("https://www.vendor.example/app_texts/venue_conditions_{0}.html", loc);

            var tapGestureRecognizerBack = new TapGestureRecognizer();
            tapGestureRecognizerBack.Tapped += (s, e) => {
				Navigation.PopModalAsync(false);
            };

			imgBack.GestureRecognizers.Add(tapGestureRecognizerBack);

			lblVersion.Text = String.Format("Version: {0}", CrossVersion.Current.Version);
		}

		protected override bool OnBackButtonPressed()
		{
			Navigation.PopModalAsync(false);

			// Returning true marks the back press as handled, so the default back navigation does
			// not also run.
			return true;
		}

		protected override void OnSizeAllocated(double Width, double Height)
		{
			base.OnSizeAllocated(Width, Height);

			if (Device.RuntimePlatform == "iOS") {
				// For a page 700 units high this requests 635, leaving 65 units for the rest of
				// the page.
				browser.HeightRequest = Height - 65;
			} else {
				// First pass - size allocated
				if (SizeAdjusted == false) {
					browser.HeightRequest = Height - 55;
				}
			}
		}
	}
}
