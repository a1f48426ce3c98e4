/*
 * Shows one piece of equipment and lets the user set a price, pick a payment method, and pay for
 * or unlock it. The constructor parses the price list, decides which price control applies, and
 * hands a PaymentSelector and this page's GoBack and SetBusy callbacks to PerformPayment. A
 * one-second timer watches the equipment's State and EquipmentOpen and redraws the button and
 * price controls through UpdateContinueButton only when they change. Every price change goes
 * through setEquipmentPrice, which clamps and rounds the value and then refreshes the payment
 * display through UpdatePaymentProvider.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using TinyIoC;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarlaDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentDetails : CustomContentPage
    {
        Equipment.EquipmentViewModel _eq;

        /// <summary>
        /// Set after the first layout pass so that, except on iOS, control sizes are computed only
        /// once.
        /// </summary>
        private bool SizeAdjusted;

        Locale lang = TinyIoCContainer.Current.Resolve<Locale>();

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so UpdateTimer_Elapsed has
        /// to marshal its UI work to the main thread.
        /// </summary>
        System.Timers.Timer updateTimer = new System.Timers.Timer(1000);

        /// <summary>
        /// EditPrice marks types whose price the user may change, and SelectPrice marks a price
        /// list with more than one entry. Together they choose between the picker, the free entry
        /// box and the fixed label in UpdateContinueButton.
        /// </summary>
        private bool EditPrice = false;
        private bool SelectPrice = false;
        /// <summary>
        /// Last values seen by the timer. The first tick redraws whenever the equipment's values
        /// differ from these defaults.
        /// </summary>
        private bool OldEquipmentOpen = false;
        private Equipment.EquipmentState OldEquipmentState;

        /// <summary>
        /// Stays null if the price list can't be parsed; SelectPrice is then false, so the picker
        /// that reads this list is never shown.
        /// </summary>
        List<decimal> amountList;

        PaymentSelector selectedProvider;

        Payment.PerformPayment performPayment;

        public EquipmentDetails(Equipment.EquipmentViewModel eq)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            _eq = eq;
            InitializeComponent();
            BindingContext = _eq;

            // Split on comma, then convert each string to decimal and store as list.
            try
            {
                // The string is split on commas first, so a list entry can't use a comma as its
                // decimal mark; entries use "." and are read the same under any culture. Any entry
                // that fails to parse throws, and the catch turns off the picker.
                amountList = new List<decimal>(Array.ConvertAll(_eq.PriceList.Split(','), x => decimal.Parse(x, System.Globalization.CultureInfo.InvariantCulture)));
                pickerPrice.ItemsSource = amountList;
                // IndexOf returns -1 when the current price isn't in the list, and the first entry
                // is used instead. For example, list 1,2,5 with price 3 selects 1; the stored
                // price stays 3 until Continue is tapped.
                pickerPrice.SelectedIndex = amountList.IndexOf(_eq.Eq.Price);
                if (pickerPrice.SelectedIndex == -1)
                {
                    pickerPrice.SelectedIndex = 0;
                }
                // A single-entry list offers no choice, so the free entry box is used instead when
                // the price is editable.
                SelectPrice = amountList.Count > 1;
            }
            catch (Exception)
            {
                SelectPrice = false;
            }

            EditPrice = _eq.Eq.Type == Equipment.EquipmentType.PayMoney || _eq.Eq.Type == Equipment.EquipmentType.PayWithCoins || 
                        _eq.Eq.Type == Equipment.EquipmentType.ClickMulti || _eq.Eq.Type == Equipment.EquipmentType.ClickOnceTime;
            ecPrice.Placeholder = "0.00";
            // N2 formats with two decimals using the current culture.
            ecPrice.Text = _eq.Eq.Price.ToString("N2");

            lblPriceValue.Text = _eq.Eq.Price.ToString("N2");

            // Credit, price and currency on the selector are filled in later by
            // UpdatePaymentProvider.
            selectedProvider = new PaymentSelector(this, false);
            selectedProvider.AvailablePaymentMethod = _eq.Eq.PaymentMethod;

            // PerformPayment gets the GoBack and SetBusy callbacks so it can drive the busy
            // overlay and leave the page itself.
            performPayment = new Payment.PerformPayment(this, _eq, 
                new Payment.PerformPayment.GoBackCallback(GoBack), 
                new Payment.PerformPayment.SetBusyCallback(SetBusy), selectedProvider);

            // Draws the initial state before the timer starts polling.
            UpdateContinueButton();

            // Update button, depending on equipment states.
            updateTimer.Elapsed += UpdateTimer_Elapsed;
            updateTimer.Enabled = true;

            TapGestureRecognizer continueTapped = new TapGestureRecognizer();
            continueTapped.Tapped += async (s, e) =>
            {
                // setEquipmentPrice may clamp or round the picked amount, so the picker is then
                // pointed at the stored price. For example, a click type with UnitPrice 1 and
                // picked 1.5 stores 1; if 1 isn't in the list, the first entry is selected.
                if (pickerPrice.IsVisible)
                {
                    // Update price and round to digits, before selection is changed.
                    setEquipmentPrice(amountList[pickerPrice.SelectedIndex]);
                    pickerPrice.SelectedIndex = amountList.IndexOf(_eq.Eq.Price);
                    if (pickerPrice.SelectedIndex == -1)
                    {
                        pickerPrice.SelectedIndex = 0;
                    }
                }

                // Buy equipment
                if (EquipmentReady())
                {
                    // With a valid method already chosen, payment starts at once; otherwise the
                    // selector modal is shown and payment runs only if it returns true. The
                    // overlay is cleared here only when PayNowTask returns false.
                    if (selectedProvider.ValidMethodSelected())
                    {
                        SetBusy(true, lang.Native("ConnectingToEquipment"), lang.Native("PleaseWait"), _eq.Eq.Connectable);
                        if (!(await performPayment.PayNowTask())) SetBusy(false, "", "", false);
                    }
                    else if (await selectedProvider.ShowModal())
                    {
                        SetBusy(true, lang.Native("ConnectingToEquipment"), lang.Native("PleaseWait"), _eq.Eq.Connectable);
                        if (!(await performPayment.PayNowTask())) SetBusy(false, "", "", false);
                    }
                    else SetBusy(false, "", "", false);
                }
            };
            btnContinue.GestureRecognizers.Add(continueTapped);

            TapGestureRecognizer unlockTapped = new TapGestureRecognizer();
            unlockTapped.Tapped += async (s, e) =>
            {
                // Unlock equipment without money, also outside the opening hours
                if (_eq.Eq.Status == Equipment.EquipmentStatus.Enabled && _eq.Eq.Connectable)
                {
                    SetBusy(true, lang.Native("ConnectingToEquipment"), lang.Native("PleaseWait"), _eq.Eq.Connectable);
                    // The steps are connect, refresh status, unlock only if the equipment is Idle,
                    // close, wait, go back. If the status check fails after connecting, the
                    // connection is closed before the overlay is cleared; if connecting fails,
                    // only the overlay is cleared.
                    if (await Equipment.EquipmentManager.Inst.EstablishConnection(_eq.Eq))
                    {
                        if (await Equipment.EquipmentManager.Inst.UpdateEquipmentStatus(_eq.Eq) && _eq.Eq.State == Equipment.EquipmentState.Idle)
                        {
                            SetBusy(true, lang.Native("Executing"), lang.Native("PleaseWait"), false);
                            await Equipment.EquipmentManager.Inst.UnlockEquipment(_eq.Eq);
                            Equipment.EquipmentManager.Inst.CloseConnection(_eq.Eq);
                            // This wait comes after closing the connection and before leaving the
                            // page.
                            await System.Threading.Tasks.Task.Delay(4000);
                            SetBusy(false, "", "", false);
                            GoBack();
                        }
                        else
                        {
                            Equipment.EquipmentManager.Inst.CloseConnection(_eq.Eq);
                            SetBusy(false, "", "", false);
                        }
                    }
                    else SetBusy(false, "", "", false);
                }
            };
            btnUnlock.GestureRecognizers.Add(unlockTapped);

            TapGestureRecognizer selectMethodTapped = new TapGestureRecognizer();
            selectMethodTapped.Tapped += async (s, e) =>
            {
                // Credit is fetched only after the modal confirms the Credit provider; if the
                // balance is below the current price, a credit purchase starts.
                if(await selectedProvider.ShowModal() && selectedProvider.SelectedProvider == Payment.PaymentProvider.Credit)
                {
                    decimal balance = await Equipment.BackendService.GetCredit(_eq.Eq.ClusterId);
                    if (balance < _eq.Eq.Price) await performPayment.BuyCreditNowTask();
                }
            };
            imgSelectMethod.GestureRecognizers.Add(selectMethodTapped);

            btnService.IsVisible = false;
        }

        /// <summary>
        /// Payment is allowed only when the equipment is both enabled and open.
        /// </summary>
        private bool EquipmentReady()
        {
            if (_eq.Eq.Status == Equipment.EquipmentStatus.Enabled && _eq.Eq.EquipmentOpen) return true;
            else return false;
        }

        private void UpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer is stopped while a tick is queued so ticks don't pile up. It restarts
            // right after the work is queued, not after the main thread has run it.
            updateTimer.Enabled = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                // Redraws only on a change, so user edits to visible controls aren't overwritten
                // every second.
                if (_eq.Eq.State != OldEquipmentState || _eq.Eq.EquipmentOpen != OldEquipmentOpen)
                {
                    OldEquipmentOpen = _eq.Eq.EquipmentOpen;
                    OldEquipmentState = _eq.Eq.State;
                    UpdateContinueButton();
                }
            });
            updateTimer.Enabled = true;
        }

        /// <summary>
        /// async void, so callers don't wait for it: the credit comes from the backend and the rest
        /// runs after that await. It runs on every size pass, on appearing and after each price
        /// change, fetching credit each time.
        /// </summary>
        private async void UpdatePaymentProvider()
        {
            selectedProvider.Credit = await Equipment.BackendService.GetCredit(_eq.Eq.ClusterId);
            selectedProvider.Price = _eq.Eq.Price;
            selectedProvider.Currency = _eq.Eq.Currency;
            selectedProvider.UpdateCardText();

            imgSelectedMethodGrid.Source = selectedProvider.PaymentIcon;
            imgSelectedMethod.Source = selectedProvider.PaymentIcon;
            lblSelectedMethodGrid.Text = selectedProvider.SelectedText;
            imgLblGrid.IsVisible = selectedProvider.SelectedTextVisible;
            // Either the grid with icon and text or the plain icon is shown, never both.
            imgSelectedMethod.IsVisible = !selectedProvider.SelectedTextVisible;
            imgSelectMethod.IsVisible = selectedProvider.ChangeMethodAllowed;
        }

        /// <summary>
        /// States are checked in priority order: Disabled, then closed, then Active (shown as
        /// Busy), then ready. The price control is the picker when EditPrice and SelectPrice, the
        /// entry when only EditPrice, and the label when not EditPrice. The unlock button appears
        /// only when the equipment is closed or ready and PulseOpenHatchTime is positive.
        /// </summary>
        private void UpdateContinueButton()
        {
            if(_eq.Eq.Status == Equipment.EquipmentStatus.Disabled)
            {
                imgContinue.Source = ImageSource.FromResource("GarlaDor.Images.ButtonRed.png");
                txtContinue.Text = lang.Native("Disabled");
                ecPrice.IsEnabled = false;
                ecPrice.IsVisible = false;
                pickerPrice.IsVisible = false;
                lblPriceValue.IsVisible = false;
                lblPrice.IsVisible = false;
                lblCurrency.IsVisible = false;
                lblClosed.IsVisible = false;
                btnUnlock.IsVisible = false;
            }
            else if(!_eq.Eq.EquipmentOpen)
            {
                imgContinue.Source = ImageSource.FromResource("GarlaDor.Images.ButtonRed.png");
                txtContinue.Text = lang.Native("Closed");
                ecPrice.IsEnabled = false;
                ecPrice.IsVisible = false;
                pickerPrice.IsVisible = false;
                lblPriceValue.IsVisible = false;
                lblPrice.IsVisible = false;
                lblCurrency.IsVisible = false;
                lblClosed.IsVisible = true;
                btnUnlock.IsVisible = (_eq.Eq.PulseOpenHatchTime > 0);
            }
            else if(_eq.Eq.State == Equipment.EquipmentState.Active)
            {
                imgContinue.Source = ImageSource.FromResource("GarlaDor.Images.ButtonRed.png");
                txtContinue.Text = lang.Native("Busy");
                ecPrice.IsEnabled = EditPrice && !SelectPrice;
                ecPrice.IsVisible = EditPrice && !SelectPrice;
                pickerPrice.IsVisible = EditPrice && SelectPrice;
                lblPriceValue.IsVisible = !EditPrice;
                lblPrice.IsVisible = true;
                lblCurrency.IsVisible = true;
                lblClosed.IsVisible = false;
                btnUnlock.IsVisible = false;
            }
            else
            {
                imgContinue.Source = ImageSource.FromResource("GarlaDor.Images.ButtonGreen.png");
                txtContinue.Text = lang.Native("Continue");
                ecPrice.IsEnabled = EditPrice && !SelectPrice;
                ecPrice.IsVisible = EditPrice && !SelectPrice;
                pickerPrice.IsVisible = EditPrice && SelectPrice;
                lblPriceValue.IsVisible = !EditPrice;
                lblPrice.IsVisible = true;
                lblCurrency.IsVisible = true;
                lblClosed.IsVisible = false;
                btnUnlock.IsVisible = (_eq.Eq.PulseOpenHatchTime > 0);
            }
        }

        private void SetBusy(bool busy, string msg1, string msg2, bool cancel)
        {
            // The indicator is centred horizontally at 0.5, and its Y is a fraction of
            // detailView's height. For example, btnLayout.Y 400, layoutText.Y 50, indicator height
            // 40 and detailView height 1010 give (400+50+20+35)/1010 = 0.5.
            Rectangle rect = new Rectangle(0.5, (btnLayout.Y + layoutText.Y + (actInd.Height / 2.0) + 35.0) / detailView.Height, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
            AbsoluteLayout.SetLayoutBounds(actInd, rect);
            actIndBackground.IsVisible = busy;
            actInd.IsVisible = busy;
            actInd.IsRunning = busy;
        }
        
        async void btnService_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ServiceEquipment(_eq.Eq));
        }

        void btnCancel_Clicked(object sender, EventArgs e)
        {
            // Cancels a pending BLE connection attempt for this equipment's Guid.
            BLE.BLEManager.Inst.CancelConnect(_eq.Eq.Guid);
        }

        protected override void OnSizeAllocated(double Width, double Height)
        {
            base.OnSizeAllocated(Width, Height);

            // Runs on every size pass, before the once-only sizing check.
            UpdatePaymentProvider();

            if (!SizeAdjusted || Device.RuntimePlatform == Device.iOS) // This is necessary because iOS is adjusting contentview when keyboard appears
            {
                SizeAdjusted = true;
                // Which layout applies depends on the picker's visibility, which
                // UpdateContinueButton has already set in the constructor. The picker layout
                // shrinks the image and buttons to leave room for a picker Height/5.15 tall. For
                // example, Height 700 gives fonts of 25 in both layouts and a picker of about
                // 135.9.
                if (pickerPrice.IsVisible)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        layoutImage.HeightRequest = Height / 7.0;
                        imgContinue.HeightRequest = Height / 16.0;
                        btnUnlock.HeightRequest = Height / 16.0;
                        btnService.HeightRequest = Height / 20.0;
                    }
                    else
                    {
                        layoutImage.HeightRequest = Height / 6.0;
                        imgContinue.HeightRequest = Height / 11.2;
                        btnUnlock.HeightRequest = Height / 11.2;
                        btnService.HeightRequest = Height / 14.0;
                    }
                    layoutImage.Padding = new Thickness(10, Height / 20.0, 10, Height / 36.0);
                    btnLayout.Padding = new Thickness(0, Height / 26.0, 0, 5);
                    layoutText.Margin = new Thickness(0, 0, 0, Height / 45.0);
                    pickerPrice.FontSize = Height / 28.0;
                    pickerPrice.HeightRequest = Height / 5.15;
                }
                else
                {
                    layoutImage.HeightRequest = Height / 4.6;
                    layoutImage.Padding = new Thickness(10, Height / 16.0, 10, Height / 28.0);
                    btnLayout.Padding = new Thickness(0, Height / 18.6, 0, 5);
                    layoutText.Margin = new Thickness(0, 0, 0, Height / 28.0);
                    imgContinue.HeightRequest = Height / 11.2;
                    btnUnlock.HeightRequest = Height / 11.2;
                    btnService.HeightRequest = Height / 14.0;
                }
                lblName.FontSize = Height / 28.0;
                lblPrice.FontSize = Height / 28.0;
                lblPriceValue.FontSize = Height / 28.0;
                lblCurrency.FontSize = Height / 28.0;
                lblDescription.FontSize = Height / 28.0;
                ecPrice.FontSize = Height / 28.0;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            UpdatePaymentProvider();
            // Refreshes both displays, since price, credit or equipment state may have changed
            // while another page was on top.
            UpdateContinueButton();

            // Suspend only if connectable equipment, otherwise scanning neither starts nor stops
            if(_eq.Eq.Connectable) BLE.BLEManager.Inst.SuspendScanning();
        }

        // Go back after buy
        private void GoBack()
        {
            // Pops only when this page is on top, so a late payment callback can't pop another
            // page. PopAsync isn't awaited.
            if (Navigation.NavigationStack.LastOrDefault() == this)
            {
                Navigation.PopAsync();
            }
        }
        private void ecPrice_Unfocused(object sender, FocusEventArgs e)
        {
            // The current price is the fallback, so text that can't be parsed leaves the price
            // unchanged.
            decimal newPrice = _eq.Eq.Price;

            try
            {
                // Parsed with the current culture, unlike the invariant parsing of the price list.
                newPrice = decimal.Parse(ecPrice.Text);
            }
            catch (Exception) {}

            setEquipmentPrice(newPrice);

            // The box is rewritten from the stored price, so it always shows the clamped and
            // rounded value.
            ecPrice.Text = _eq.Eq.Price.ToString("N2");
        }

        private void setEquipmentPrice(decimal price)
        {
            // The cap is 100, or 500 for connectable equipment. A negative price becomes 1, while
            // zero is kept.
            decimal maxEquipmentPrice = 100;
            if (_eq.Eq.Connectable)
            {
                maxEquipmentPrice = 500;
            }
            if (price < 0)
            {
                price = 1;
            }
            if (price > maxEquipmentPrice)
            {
                price = maxEquipmentPrice;
            }
            if (_eq.Eq.Type == Equipment.EquipmentType.ClickMulti || _eq.Eq.Type == Equipment.EquipmentType.ClickOnceTime)
            {
                // For click types, the price is rounded down to a whole number of units because
                // the cast truncates. For example, price 7.5 with UnitPrice 2 gives 3 clicks and a
                // price of 6.
                int clicks = (int)(price / _eq.Eq.UnitPrice);
                price = _eq.Eq.UnitPrice * clicks;
            }
            _eq.Eq.Price = price;

            UpdatePaymentProvider();
        }
    }
}
