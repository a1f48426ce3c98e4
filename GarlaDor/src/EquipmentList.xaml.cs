/*
 * Shows the Bluetooth equipment the EquipmentManager currently reports and lets the user pay for
 * or unlock it. A one-second timer calls RefreshDeviceList on the main thread. That method shows
 * one of three layouts: a detail view with price and payment controls when the first device
 * reports an EquipmentCount of 1, a list when it reports more, and an empty view when nothing is
 * found and the background indicator is hidden. The detail view keeps SingleEq, performPayment and
 * selectedProvider current, and the tap handlers read them. UpdateContinueButton and
 * UpdatePaymentProvider then turn that state into the visible controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using GarlaDor.BLE;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using GarlaDor.Equipment;
using GarlaDor.Payment;
using Rg.Plugins.Popup.Services;
using GarlaDor.Resources;
using System.Timers;
using TinyIoC;

namespace GarlaDor
{
    public partial class EquipmentList : SlideOverKit.MenuContainerPage
    {
        /// <summary>
        /// Lets the Bluetooth-off hint show only on the first timer tick, not on every tick.
        /// </summary>
        private bool _firstTimeLaunch = true;
        /// <summary>
        /// Counts timer ticks and sets the on/off rhythm of IsBusy; see the trace in
        /// UpdateTimer_Elapsed.
        /// </summary>
        private int _scanCounter;
        Locale lang = TinyIoCContainer.Current.Resolve<Locale>();
        /// <summary>
        /// A 1000 ms interval, so the device list and busy rhythm advance once per second while the
        /// timer is enabled.
        /// </summary>
        private Timer updateTimer = new Timer(1000);
        public ImageSource Image { get; set; }
        public string Name { get; set; }
        public string Currency { get; set; }
        public string Description { get; set; }
        private bool SizeAdjusted = false;
        private ObservableCollection<EquipmentViewModel> _eqpList;

        /// <summary>
        /// Stays null until the list layout is first shown; RefreshDeviceList then creates it and
        /// binds it as the list's ItemsSource.
        /// </summary>
        private ObservableCollection<EquipmentViewModel> EqpList
        {
            get
            {
                return _eqpList;
            }

            set
            {
                _eqpList = value;
            }
        }

        /// <summary>
        /// True means the next single-equipment refresh with loaded info must rebuild the price
        /// controls; it goes back to true whenever the list or empty view is shown.
        /// </summary>
        private bool LoadEquipment = true;
        /// <summary>
        /// Reused across ticks and refilled by ReadData, so the detail view keeps one view model
        /// while exactly one machine is present.
        /// </summary>
        private EquipmentViewModel SingleEq;
        /// <summary>
        /// These two hold the state and open flag from the previous tick, so the continue button is
        /// redrawn only when either changes.
        /// </summary>
        private EquipmentState OldEquipmentState;
        private bool OldEquipmentOpen;
        /// <summary>
        /// True for the four equipment types whose price the user may change.
        /// </summary>
        private bool EditPrice;
        /// <summary>
        /// True only when the parsed price list has more than one entry; it picks the picker over
        /// the free-text entry.
        /// </summary>
        private bool SelectPrice;
        private double FontSize;
        private Thickness ImageMargin = new Thickness(20, 0, 30, 0);
        private double ImageSize;
        private Thickness RowMargin = new Thickness(0, 0, 0, 0);
        /// <summary>
        /// Prices parsed from SingleEq.PriceList; the picker's SelectedIndex points into this list.
        /// </summary>
        private List<decimal> amountList;
        /// <summary>
        /// True only while the detail layout for a single machine is shown; every handler that
        /// touches SingleEq checks it first.
        /// </summary>
        private bool EquipmentAvailable;
        private PaymentSelector selectedProvider;
        /// <summary>
        /// Created again on every single-equipment refresh, so it always wraps the current SingleEq
        /// and selectedProvider.
        /// </summary>
        private PerformPayment performPayment;

        public EquipmentList()
        {
            // An empty back button title, so pushed pages show only the arrow.
            NavigationPage.SetBackButtonTitle(this, "");
            this.InitializeComponent();

            // The timer starts here, so the first refresh runs about one second after the page is
            // built.
            updateTimer.Elapsed += UpdateTimer_Elapsed;
            updateTimer.Enabled = true;
            // The page binds to itself, so the OnPropertyChanged calls for Image, Name, Currency
            // and Description in RefreshDeviceList update the view.
            BindingContext = this;

            // Created once and kept for the page's lifetime; UpdatePaymentProvider only refreshes
            // its fields.
            selectedProvider = new PaymentSelector(this, false);

            // == BUTTON HELP ==
            TapGestureRecognizer helpTapped = new TapGestureRecognizer();
            helpTapped.Tapped += async (s, e) =>
            {
                InputAlertDialogBase dialog = new InputAlertDialogBase("Info", lang.Native("Troubleshoot"));
                dialog.ShowPopup();
            };
            layoutHelp.GestureRecognizers.Add(helpTapped);

            // The overflow tap below opens this slide menu through ShowMenu.
            SlideMenu = new OverflowMenu(this);

            // === BUTTON OVERFLOW ===
            TapGestureRecognizer overflowTapped = new TapGestureRecognizer();
            overflowTapped.Tapped += (s, e) =>
            {
                ShowMenu();
            };
            layoutOverflow.GestureRecognizers.Add(overflowTapped);

            // === BUTTON CONTINUE === 
            TapGestureRecognizer continueTapped = new TapGestureRecognizer();
            continueTapped.Tapped += async (s, e) =>
            {
                // A visible picker means the price comes from the list. The chosen amount is
                // applied first; then the picker is set to the index of the price now stored, or
                // to 0 if that price is not in the list.
                if (pickerPrice.IsVisible)
                {
                    setEquipmentPrice(amountList[pickerPrice.SelectedIndex]);
                    // Example: with amounts [1.50; 2.00] and a stored price of 2.00 the index is
                    // 1; a price of 3.00 gives -1, and the next line falls back to 0.
                    pickerPrice.SelectedIndex = amountList.IndexOf(SingleEq.Eq.Price);
                    if (pickerPrice.SelectedIndex == -1) pickerPrice.SelectedIndex = 0;
                }

                // Ready
                if (EquipmentReady())
                {
                    // With a valid method already chosen, payment starts at once; otherwise the
                    // selector dialog is shown first.
                    if (selectedProvider.ValidMethodSelected())
                    {
                        SetBusy(true, lang.Native("ConnectingToEquipment"), lang.Native("PleaseWait"), SingleEq.Eq.Connectable);
                        // The busy overlay is cleared only when PayNowTask returns false; on
                        // success it is left as it is.
                        if (!(await performPayment.PayNowTask()))
                        { // Payment failed or was cancelled.
                            SetBusy(false, "", "", false);
                        }
                    }
                    else if (await selectedProvider.ShowModal())
                    {
                        // The user confirmed a method in the dialog, so the button text and image
                        // are redrawn before paying.
                        UpdateContinueButton();
                        SetBusy(true, lang.Native("ConnectingToEquipment"), lang.Native("PleaseWait"), SingleEq.Eq.Connectable);
                        if (!(await performPayment.PayNowTask()))
                        { // Payment failed or was cancelled.
                            SetBusy(false, "", "", false);
                        }
                    }
                    else
                    {
                        // The user closed the dialog without choosing, so the overlay is reset.
                        SetBusy(false, "", "", false);
                    }
                }
            };
            btnContinue.GestureRecognizers.Add(continueTapped);

            // === BUTTON UNLOCK ===
            TapGestureRecognizer unlockTapped = new TapGestureRecognizer();
            unlockTapped.Tapped += async (s, e) =>
            {
                // A closed machine can still be unlocked: the button is shown outside the opening
                // hours too.
                if (EquipmentReady() || (EquipmentAvailable && !SingleEq.Eq.EquipmentOpen))
                {
                    // Only connectable machines can be unlocked; for others the tap does nothing.
                    if (SingleEq.Eq.Connectable)
                    {
                        SetBusy(true, lang.Native("ConnectingToEquipment"), lang.Native("PleaseWait"), SingleEq.Eq.Connectable);

                        if (await EquipmentManager.Inst.EstablishConnection(SingleEq.Eq))
                        {
                            // The unlock command is sent only if the status read succeeds and the
                            // machine is Idle; in every branch the connection is closed again.
                            if (await EquipmentManager.Inst.UpdateEquipmentStatus(SingleEq.Eq) && SingleEq.Eq.State == EquipmentState.Idle)
                            {
                                SetBusy(true, lang.Native("Executing"), lang.Native("PleaseWait"), false);
                                await EquipmentManager.Inst.UnlockEquipment(SingleEq.Eq);
                                EquipmentManager.Inst.CloseConnection(SingleEq.Eq);

                                // The executing overlay stays up for four seconds after the unlock
                                // before it is cleared.
                                await Task.Delay(4000);
                                SetBusy(false, "", "", false);
                            }
                            else
                            {
                                EquipmentManager.Inst.CloseConnection(SingleEq.Eq);
                                SetBusy(false, "", "", false);
                            }
                        }
                        else
                        {
                            SetBusy(false, "", "", false);
                        }
                    }
                }
            };
            btnUnlock.GestureRecognizers.Add(unlockTapped);

            // === BUTTON SELECT METHOD ===
            TapGestureRecognizer changeMethodTapped = new TapGestureRecognizer();
            changeMethodTapped.Tapped += async (s, e) =>
            {
                // The payment method can only be changed in the detail layout of a single machine.
                if (EquipmentAvailable)
                {
                    if (await selectedProvider.ShowModal())
                    {
                        UpdateContinueButton();
                        // If the user picks credit and the backend balance for the machine's
                        // cluster is below the price, the credit purchase flow starts at once; for
                        // example, credit 1.00 against price 1.50 starts it.
                        if (selectedProvider.SelectedProvider == PaymentProvider.Credit)
                        {
                            decimal credit = await BackendService.GetCredit(SingleEq.Eq.ClusterId);

                            if (credit < SingleEq.Eq.Price)
                            {
                                await performPayment.BuyCreditNowTask();
                            }
                        }                        
                    }
                }
            };
            imgSelectMethod.GestureRecognizers.Add(changeMethodTapped);

            // The logo is loaded from an embedded resource, not from a file or URL.
            imgLogo.Source = ImageSource.FromResource("GarlaDor.Images.OblevikHeaderLogo.png");
        }

        /// <summary>
        /// Returns true only when a single machine is shown, Bluetooth is on, the machine is not
        /// Active, its status is Enabled and it is open. The checks run in that order, and the
        /// first two failures show a popup, so callers get user feedback as a side effect. A
        /// disabled or closed machine returns false with no popup.
        /// </summary>
        private bool EquipmentReady()
        {
            if (EquipmentAvailable)
            {
                if (!BLEManager.Inst.IsEnabled())
                {
                    InputAlertDialogBase dialog = new InputAlertDialogBase(lang.Native("Error"), lang.Native("BLENotSupporterError"));
                    dialog.ShowPopup();
                }
                else if (SingleEq.Eq.State == EquipmentState.Active)
                {
                    // Shown only when Bluetooth is on, because the Bluetooth check comes first.
                    InputAlertDialogBase dialog = new InputAlertDialogBase("Info", lang.Native("EquipmentBusy"));
                    dialog.ShowPopup();
                }
                else if (SingleEq.Eq.Status .Equals( EquipmentStatus.Enabled) && SingleEq.Eq.EquipmentOpen)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Called on the main thread on every timer tick. It first prunes the list, then picks a
        /// layout from devices[0].EquipmentCount rather than from the array length. Last, it
        /// refreshes either the single-machine detail or the list cells.
        /// </summary>
        async void RefreshDeviceList()
        {
            // Remove unavailable equipments
            EquipmentEqualityComparer equalityComparer = new EquipmentEqualityComparer();
            Equipment.Equipment[] devices;
            // The out array is treated as non-null below; an empty array leads to the empty view
            // branch.
            EquipmentManager.Inst.GetEquipments(out devices);

            if (EqpList != null)
            {
                // The loop runs backwards so that RemoveAt does not shift an entry that is still
                // to be checked.
                for (int i = EqpList.Count - 1; i >= 0; i--)
                {
                    if (!devices.Contains(EqpList[i].Eq, equalityComparer))
                    {
                        // If previously available equipment are not available anymore -> remove
                        EqpList.RemoveAt(i);
                    }
                }
            }

            // Add new equipmetns if detected and re-render views
            if (devices.Count() > 0)
            {
                // The count comes from the first device, so its value, not the number of scanned
                // entries, decides between detail and list.
                if (devices[0].EquipmentCount == 1)
                {
                    EquipmentAvailable = true;
                    if (SingleEq == null)
                    {
                        SingleEq = new EquipmentViewModel();
                    }
                    SingleEq.ReadData(devices[0]);
                    // The payment helper is rebuilt each tick around the refreshed SingleEq and
                    // SetBusy, so the continue handler always pays for the current data.
                    performPayment = new PerformPayment(this, SingleEq, null, SetBusy, selectedProvider);

                    emptyView.IsVisible = false;
                    lstView.IsVisible = false;
                    detailView.IsVisible = true;

                    // The price setup runs once per detail session, and only after the machine's
                    // info has loaded, so user input in the picker or entry is not overwritten
                    // every second.
                    if (LoadEquipment && devices[0].InfoLoaded)
                    {
                        LoadEquipment = false;

                        try
                        {
                            // The price list is comma-separated with "." decimals, so "1.50,2.00"
                            // becomes [1.50; 2.00] under any culture; any parse failure lands in
                            // the catch and turns off price selection.
                            amountList = new List<decimal>(Array.ConvertAll(SingleEq.PriceList.Split(','), x => Decimal.Parse(x, System.Globalization.CultureInfo.InvariantCulture)));

                            pickerPrice.ItemsSource = amountList;
                            // The picker's current item follows the machine's stored price;
                            // unknown prices fall back to the first amount.
                            pickerPrice.SelectedIndex = amountList.IndexOf(SingleEq.Eq.Price);
                            if (pickerPrice.SelectedIndex == -1) pickerPrice.SelectedIndex = 0;

                            // A single amount counts as no choice, so the free-text entry or the
                            // label is used instead of the picker.
                            SelectPrice = amountList.Count > 1;
                        }
                        catch (Exception)
                        {
                            SelectPrice = false;
                        }

                        // These four types let the user edit the price; all other types show the
                        // price read-only in lblPriceValue.
                        EditPrice = SingleEq.Eq.Type == EquipmentType.PayMoney
                                    || SingleEq.Eq.Type == EquipmentType.PayWithCoins
                                    || SingleEq.Eq.Type == EquipmentType.ClickMulti
                                    || SingleEq.Eq.Type == EquipmentType.ClickOnceTime;

                        ecPrice.Placeholder = "0.00";
                        // "N2" uses the current culture with two decimals, so a price of 1.5 shows
                        // as "1.50" in an English culture.
                        ecPrice.Text = SingleEq.Eq.Price.ToString("N2");
                        lblPriceValue.Text = SingleEq.Eq.Price.ToString("N2");
                        UpdateContinueButton();
                    }

                    // The button is redrawn only when the state or open flag differs from the
                    // previous tick.
                    if (SingleEq.Eq.State != OldEquipmentState || SingleEq.Eq.EquipmentOpen != OldEquipmentOpen)
                    {
                        UpdateContinueButton();
                    }

                    // Runs on every tick without being awaited, so the credit shown keeps up with
                    // the backend.
                    UpdatePaymentProvider();
                    OldEquipmentState = SingleEq.Eq.State;
                    OldEquipmentOpen = SingleEq.Eq.EquipmentOpen;


                    // Each property is followed by OnPropertyChanged because these are plain
                    // auto-properties bound through BindingContext = this.
                    Image = SingleEq.Image;
                    OnPropertyChanged("Image");
                    Name = SingleEq.Name;
                    OnPropertyChanged("Name");
                    Currency = SingleEq.Currency;
                    OnPropertyChanged("Currency");
                    Description = SingleEq.Description;
                    OnPropertyChanged("Description");
                }
                else if (devices[0].EquipmentCount > 1)
                {
                    // More than one -> render list
                    double rows = (devices[0].EquipmentCount == 2) ? 2.0 : 3.0;

                    // The "- 270" (or for iOS "- 290") represents the heigt of the upper- and lower area.
                    // You have to change it, when you change the size of something upon. 290/270 must be equal to the height of upper and lower part of the list view.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // Example for iOS: with a page Height of 890, three rows and ImageSize
                        // 100, RowHeight is (890-290)/3 = 200, and the top and bottom margins are
                        // (600-300)/6 = 50 each.
                        this.devices.RowHeight = (int)((Height - 290) / (rows));
                        RowMargin.Top = (int)((Height - 290 - ImageSize * rows) / (rows * 2));
                        RowMargin.Bottom = (int)((Height - 290 - ImageSize * rows) / (rows * 2));
                    }
                    else
                    {
                        // Same sum with 270: Height 870 with two rows and ImageSize 100 gives a
                        // RowHeight of 300 and margins of (600-200)/4 = 100.
                        this.devices.RowHeight = (int)((Height - 270) / rows);
                        RowMargin.Top = (int)((Height - 270 - ImageSize * rows) / (rows * 2));
                        RowMargin.Bottom = (int)((Height - 270 - ImageSize * rows) / (rows * 2));
                    }

                    // Leaving the detail layout drops focus from the price entry and sets
                    // LoadEquipment again, so the price controls are rebuilt if a single machine
                    // comes back.
                    EquipmentAvailable = false;
                    ecPrice.Unfocus();
                    LoadEquipment = true;
                    emptyView.IsVisible = false;
                    lstView.IsVisible = true;
                    detailView.IsVisible = false;

                    foreach (Equipment.Equipment equipment in devices)
                    {
                        if (EqpList == null)
                        {
                            EqpList = new ObservableCollection<EquipmentViewModel>();
                            this.devices.ItemsSource = EqpList;
                        }

                        bool equipmentAlreadyExists = false;
                        // This is necessary to avoid duplicates and re-render existing cells.
                        for (int i = EqpList.Count - 1; i >= 0; i--)
                        {
                            // Machines are matched by RealMAC; a known one only gets its data
                            // refreshed in place, so its cell is not rebuilt.
                            if (EqpList[i].Eq.RealMAC.Equals(equipment.RealMAC))
                            {
                                // If detected loop over list elements and check whether the id is already in our list
                                EqpList[i].ReadData(equipment);
                                equipmentAlreadyExists = true;
                            }
                        }

                        if (!equipmentAlreadyExists)
                        {
                            EquipmentViewModel eq = new EquipmentViewModel();
                            eq.ReadData(equipment);
                            // Only new cells get the current font, image and margin sizes; cells
                            // already in the list keep the values they were given when added.
                            eq.FontSize = FontSize;
                            eq.ImageMarginSize = ImageMargin;
                            eq.ImageSize = ImageSize;
                            eq.RowMarginSize = RowMargin;
                            EqpList.Add(eq);
                        }
                    }
                }
            }
            else
            {
                // With no devices, the empty view replaces the others only while the background
                // indicator is hidden; otherwise the previous layout stays.
                if (actIndBackground.IsVisible == false)
                {
                    // Still scanning -> Show empty list
                    EquipmentAvailable = false;
                    ecPrice.Unfocus();
                    LoadEquipment = true;
                    emptyView.IsVisible = true;
                    lstView.IsVisible = false;
                    detailView.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread, so all UI work is posted to the main thread. The timer is off
        /// while the handler runs and turned back on at its end.
        /// </summary>
        private void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            updateTimer.Enabled = false;
            if (_firstTimeLaunch)
            {
                _firstTimeLaunch = false;
                if (BLEManager.Inst.IsEnabled() == false)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        InputAlertDialogBase dialog = new InputAlertDialogBase("Info", lang.Native("EnsureBLEEnabled"));
                        dialog.ShowPopup();
                    });
                }
            }

            // animate busy indicator while blueooth is scanning
            if (_scanCounter++ % 5 == 0)
            {
                // _scanCounter is read before it is incremented, and the else test uses the new
                // value. Ticks 0, 1, 2 give values 0, 2, 3, so IsBusy turns on at tick 0, off at
                // tick 2, on again at tick 5: about two seconds on, three off.
                Device.BeginInvokeOnMainThread(() => IsBusy = true);
            }
            else if (_scanCounter % 5 == 3)
            {
                Device.BeginInvokeOnMainThread(() => IsBusy = false);
            }

            // Only queued here; the refresh runs later on the main thread, after this handler has
            // re-enabled the timer.
            Device.BeginInvokeOnMainThread(() =>
            {
                RefreshDeviceList();
            });

            updateTimer.Enabled = true;
        }

        /// <summary>
        /// Clears the selection at once so no row stays highlighted; taps are handled in
        /// devices_ItemTapped.
        /// </summary>
        private void devices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                devices.SelectedItem = null;
            }
        }

        /// <summary>
        /// Blocks navigation when Bluetooth is off or the tapped machine is Active; otherwise it
        /// opens EquipmentDetails for that view model.
        /// </summary>
        private async void devices_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!BLEManager.Inst.IsEnabled())
            {
                InputAlertDialogBase dialog = new InputAlertDialogBase(lang.Native("Error"), lang.Native("BLENotSupporterError"));
                dialog.ShowPopup();
                return;
            }

            if (e.Item != null)
            {
                EquipmentViewModel selEq = e.Item as EquipmentViewModel;
                if (selEq != null)
                {
                    if (selEq.Eq.State == EquipmentState.Active )
                    {
                        InputAlertDialogBase dialog = new InputAlertDialogBase("Info", lang.Native("EquipmentBusy"));
                        dialog.ShowPopup();
                        return;
                    }

                    // The list is disabled while the page is pushed, so a second tap cannot push
                    // the details page twice.
                    this.devices.IsEnabled = false;
                    // A machine whose info has not loaded yet ignores the tap, and the list is
                    // simply enabled again.
                    if (selEq.Eq.InfoLoaded)
                    {
                        await Navigation.PushAsync(new EquipmentDetails(selEq));
                    }
                    this.devices.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Copies the machine's payment methods, price and currency into the selector. It also
        /// fetches the cluster's credit from the backend, then shows the selector's icon, text and
        /// change option.
        /// </summary>
        private async void UpdatePaymentProvider()
        {
            if (EquipmentAvailable)
            {
                selectedProvider.AvailablePaymentMethod = SingleEq.Eq.PaymentMethod;
                selectedProvider.Credit = await BackendService.GetCredit(SingleEq.Eq.ClusterId);
                selectedProvider.Price = SingleEq.Eq.Price;
                selectedProvider.Currency = SingleEq.Eq.Currency;
                selectedProvider.UpdateCardText();

                imgSelectedMethodGrid.Source = selectedProvider.PaymentIcon;
                imgSelectedMethod.Source = selectedProvider.PaymentIcon;
                lblSelectedMethodGrid.Text = selectedProvider.SelectedText;

                // The icon with its text and the bare icon are alternatives; SelectedTextVisible
                // picks which of the two is shown.
                imgLblGrid.IsVisible = selectedProvider.SelectedTextVisible;
                imgSelectedMethod.IsVisible = !selectedProvider.SelectedTextVisible;
                imgSelectMethod.IsVisible = selectedProvider.ChangeMethodAllowed;
            }
        }

        /// <summary>
        /// Checks run in order Disabled, closed, Active, then ready, and the first match wins. A
        /// disabled machine shows "Disabled" even when it is also closed. Only the ready case shows
        /// the green button.
        /// </summary>
        private void UpdateContinueButton()
        {
            if (EquipmentAvailable)
            {
                if (SingleEq.Eq.Status == EquipmentStatus.Disabled)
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
                else if (SingleEq.Eq.EquipmentOpen == false)
                {
                    // A closed machine hides all price controls. The unlock button still shows
                    // when the hatch has a pulse time above zero, which the unlock handler's
                    // closed-machine case relies on.
                    imgContinue.Source = ImageSource.FromResource("GarlaDor.Images.ButtonRed.png");
                    txtContinue.Text = lang.Native("Closed");
                    ecPrice.IsEnabled = false;
                    ecPrice.IsVisible = false;
                    pickerPrice.IsVisible = false;
                    lblPriceValue.IsVisible = false;
                    lblPrice.IsVisible = false;
                    lblCurrency.IsVisible = false;
                    lblClosed.IsVisible = true;
                    btnUnlock.IsVisible = SingleEq.Eq.PulseOpenHatchTime > 0;
                }
                else if (SingleEq.Eq.State == EquipmentState.Active)
                {
                    imgContinue.Source = ImageSource.FromResource("GarlaDor.Images.ButtonRed.png");
                    txtContinue.Text = lang.Native("Busy");
                    // Price controls in both Active and ready: an editable type with several
                    // amounts gets the picker, an editable type with one amount gets the free-text
                    // entry, and other types get the read-only label.
                    ecPrice.IsEnabled = EditPrice & !SelectPrice;
                    ecPrice.IsVisible = EditPrice & !SelectPrice;
                    pickerPrice.IsVisible = EditPrice & SelectPrice;
                    lblPriceValue.IsVisible = !EditPrice;
                    lblPrice.IsVisible = true;
                    lblCurrency.IsVisible = true;
                    lblClosed.IsVisible = false;
                    btnUnlock.IsVisible = false;
                }
                else
                {
                    // Ready to pay: the unlock button is shown only when the hatch has a positive
                    // pulse time.
                    imgContinue.Source = ImageSource.FromResource("GarlaDor.Images.ButtonGreen.png");
                    txtContinue.Text = lang.Native("Continue");
                    ecPrice.IsEnabled = EditPrice & !SelectPrice;
                    ecPrice.IsVisible = EditPrice & !SelectPrice;
                    pickerPrice.IsVisible = EditPrice & SelectPrice;
                    lblPriceValue.IsVisible = !EditPrice;
                    lblPrice.IsVisible = true;
                    lblCurrency.IsVisible = true;
                    lblClosed.IsVisible = false;
                    btnUnlock.IsVisible = SingleEq.Eq.PulseOpenHatchTime > 0;
                }
            }
        }
    }
}
