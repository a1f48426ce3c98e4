/*
 * Builds a slide-out menu for a MenuContainerPage and wires its labels and demo switch. Each of
 * the five tappable labels pushes a new modal page, without animation, onto the owning page's
 * navigation stack. Switch colours and the top margin are chosen per runtime platform. The demo
 * switch flips the shared EquipmentManager demo flag, stopping BLE scanning when demo mode turns
 * on and restarting it when demo mode turns off.
 */
using System;
using GarlaDor.BLE;
using GarlaDor.Equipment;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarlaDor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OverflowMenu : SlideMenuView
	{
		/// <summary>
		/// Page whose Navigation receives the modal pages; it is set before any tap handler is
		/// attached, so the handlers can always reach it.
		/// </summary>
		MenuContainerPage _owner;

		public OverflowMenu (MenuContainerPage mcp)
		{
			_owner = mcp;

			InitializeComponent();

			if (Device.RuntimePlatform == "iOS") {
				swDemo.SwitchOnColor = Color.FromHex ("#8AC43F");
				swDemo.SwitchOffColor = Color.FromHex ("#E2E2E2");
				swDemo.SwitchThumbColor = Color.LightGray;
			} else {
				swDemo.SwitchOnColor = Color.FromHex ("#309000");
				swDemo.SwitchOffColor = Color.DarkGray;
				swDemo.SwitchThumbColor = Color.LightGray;
			}

			imgLogo.Source = ImageSource.FromResource("GarlaDor.Images.OblevikMenuLogo.png");

			// On platforms other than iOS and Android, TopMargin keeps its default value.
			switch (Device.RuntimePlatform) {
				case "iOS": TopMargin = 30;
					break;
				case "Android": TopMargin = 0;
					break;
			}

			TapGestureRecognizer labelTapGestureRecognizerSettings = new TapGestureRecognizer();
			labelTapGestureRecognizerSettings.Tapped += async (s, e) => {
				// A fresh Settings page is created on every tap, so no page state carries over
				// between openings.
				await _owner.Navigation.PushModalAsync(new Settings(), false);
			};
			lblSettings.GestureRecognizers.Add(labelTapGestureRecognizerSettings);

			TapGestureRecognizer labelTapGestureRecognizerHistory = new TapGestureRecognizer();
			labelTapGestureRecognizerHistory.Tapped += async (s, e) => {
				await _owner.Navigation.PushModalAsync(new History (), false);
			};
			lblHistory.GestureRecognizers.Add(labelTapGestureRecognizerHistory);

			TapGestureRecognizer labelTapGestureRecognizerAbout = new TapGestureRecognizer();
			labelTapGestureRecognizerAbout.Tapped += async (s, e) => {
				await _owner.Navigation.PushModalAsync(new AboutApp(), false);
			};
			lblAbout.GestureRecognizers.Add(labelTapGestureRecognizerAbout);

			TapGestureRecognizer labelTapGestureRecognizerGdpr = new TapGestureRecognizer();
			labelTapGestureRecognizerGdpr.Tapped += async (s, e) => {
				await _owner.Navigation.PushModalAsync(new Gdpr(), false);
			};
			lblGdpr.GestureRecognizers.Add(labelTapGestureRecognizerGdpr);

			TapGestureRecognizer labelTapGestureRecognizerConditions = new TapGestureRecognizer();
			labelTapGestureRecognizerConditions.Tapped += async (s, e) => {
				await _owner.Navigation.PushModalAsync(new Conditions(), false);
			};
			lblConditions.GestureRecognizers.Add(labelTapGestureRecognizerConditions);
		}

		/// <summary>
		/// Demo switch: toggles demo mode and starts/stops scanning.
		/// </summary>
		/// <param name="sender">Sender object, in this case the DEMO switch</param>
		/// <param name="e">Event args.</param>
		void swDemo_OnChanged (object sender, ToggledEventArgs e)
		{
			// The branch follows the current IsInDemoMode flag, not e.Value, so each toggle
			// inverts demo mode whatever the switch reports.
			if (!EquipmentManager.Inst.IsInDemoMode) {
				BLEManager.Inst.StopScanning ();
				EquipmentManager.Inst.IsInDemoMode = true;
			} else {
				BLEManager.Inst.StartScanning ();
				EquipmentManager.Inst.IsInDemoMode = false;
			}
		}
	}
}
