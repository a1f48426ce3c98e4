/*
 * Loads the privacy text for the current app language into a web view and closes this modal page
 * from the back image or the hardware back button.
 */
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System.Runtime.CompilerServices;
using TinyIoC;
using Device = Xamarin.Forms.Device;
namespace GarlaDor
{
	public partial class Gdpr : ContentPage
	{
		bool SizeAdjusted = false;
		Locale lang = TinyIoCContainer.Current.Resolve<Locale>();

		public Gdpr()
		{
			InitializeComponent();

			string locale = lang.CurrLang;
			// Only these seven codes keep their own page; any other code falls back to "en".
			switch (locale)
			{
				case "en":
				case "da":
				case "nb":
				case "sv":
				case "de":
				case "fr":
				case "it":
					break;
				default:
					locale = "en";
					break;
			}
			browser.Source = string.Format("https://www.vendor.example/app_texts/client_gdpr_{0}.html", locale);

			TapGestureRecognizer tapped = new TapGestureRecognizer();
			tapped.Tapped += (s, e) =>
			{
				Navigation.PopModalAsync(false);
			};
			imgBack.GestureRecognizers.Add(tapped);
		}

		/// <summary>
		/// Returning true stops the default back handling, so only this non-animated modal pop
		/// runs.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			Navigation.PopModalAsync(false);
			return true;
		}

		protected override void OnSizeAllocated(double Width, double Height)
		{
			base.OnSizeAllocated(Width, Height);
			// On iOS 65 units are reserved, so a 700-unit page gives a 635-unit browser; elsewhere
			// 55 units, only while SizeAdjusted is false.
			if (Device.RuntimePlatform == "iOS")
			{
				browser.HeightRequest = Height - 65;
			}
			else
			{
				if (!this.SizeAdjusted)
				{
					browser.HeightRequest = Height - 55;
				}
			}

		}
	}
}
