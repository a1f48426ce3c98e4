/*
 * Shows the transaction history for this device on a modal page. Each time the page appears, the
 * list is emptied and disabled under a spinner, refilled from the backend by device id, then
 * re-enabled.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using GarlaDor.Equipment;
using Plugin.DeviceInfo;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace GarlaDor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class History : ContentPage
	{
		/// <summary>
		/// Shared across loads and cleared before each fetch, so repeat visits don't duplicate
		/// rows.
		/// </summary>
		private ObservableCollection<TransactionRecord> _records = new ObservableCollection<TransactionRecord>();
		
		public History()
		{
			InitializeComponent();
			
			TapGestureRecognizer backTap = new TapGestureRecognizer();
			backTap.Tapped += (s, e) => {Navigation.PopModalAsync(false);};
			imgBack.GestureRecognizers.Add(backTap);
		}
		protected override bool OnBackButtonPressed()
		{
			Navigation.PopModalAsync(false);
			// Returning true suppresses default back handling, so only the modal pop runs.
			return true;
		}

		private async void FetchTransactions()
		{
			actLoading.IsVisible = true;
			actLoading.IsRunning = true;

			lstTrans.IsEnabled = false;
			lstTrans.ItemsSource = null;
			
			_records.Clear();

			var transactions = await BackendService.FetchTransHistory(CrossDeviceInfo.Current.Id);

			foreach (var record in transactions)
			{
				 _records.Add(record);
			}
			
			lstTrans.ItemsSource = _records;
			lstTrans.Footer = new BoxView() {HeightRequest = 100};

			actLoading.IsVisible = false;;
			actLoading.IsRunning = false;

			lstTrans.IsEnabled = true;
		}
		
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Not awaited, so OnAppearing returns before records arrive.
			FetchTransactions();
		}

		private void trans_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem != null)
			{
				// Clearing re-raises this event with null, which the check ignores.
				lstTrans.SelectedItem = null;
			}
		}

		private void trans_ItemTapped(object sender, ItemTappedEventArgs e)
		{
		}
	}
}
