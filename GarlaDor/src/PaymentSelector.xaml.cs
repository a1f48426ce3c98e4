/*
 * Shows a page where the user picks how to pay, and lets a caller await that choice. A caller sets
 * AvailablePaymentMethod, Price, Credit and Currency, then awaits ShowModal. ShowModal pushes the
 * page and blocks on waitHandle on a worker thread until a tap handler or the back button sets it.
 * Each tap handler records the provider, icon and text and sets _dialogOk before releasing the
 * wait; outside refill mode it also saves the choice through Settings. SetProvider rebuilds the
 * displayed choice from the amounts and the saved method, and when Credit covers Price the account
 * is forced and changing method is not allowed.
 */
using Microsoft.AppCenter.Analytics;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GarlaDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentSelector : CustomContentPage
    {
        /// <summary>
        /// Read by the tap handlers, OnAppearing, OnSizeAllocated and ValidMethodSelected. With 0,
        /// every row is hidden and no tap does anything.
        /// </summary>
        public int AvailablePaymentMethod {get; set;}

        /// <summary>
        /// The page whose navigation stack ShowModal pushes this selector onto.
        /// </summary>
        private ContentPage page;
        /// <summary>
        /// AutoReset lets exactly one waiter through per Set and then re-arms. ShowModal resets it
        /// first, so a Set left over from an extra tap does not end the next wait.
        /// </summary>
        private System.Threading.EventWaitHandle waitHandle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);

        /// <summary>
        /// The value returned by ShowModal. It is true only when a tap handler accepted a method;
        /// OnAppearing and the back button set it to false.
        /// </summary>
        private bool _dialogOk;
        /// <summary>
        /// In refill mode the account row is hidden, and taps do not overwrite the saved payment
        /// method.
        /// </summary>
        private bool refill;
        private decimal _price;
        private decimal _credit;
        public string _currency;

        /// <summary>
        /// Field initializers run before the constructor body, so the title can already be
        /// localized there.
        /// </summary>
        Locale lang = TinyIoC.TinyIoCContainer.Current.Resolve<Locale>();


        /// <summary>
        /// The setter reruns SetProvider only when the value actually changes, so assigning the
        /// same price does not reload the saved method.
        /// </summary>
        public decimal Price
        {
            get { return _price; }
            set
            {
                if (_price != value)
                {
                    _price = value;
                    SetProvider();
                }
            }
        }

        /// <summary>
        /// Like Price, a change reruns SetProvider, because the credit decides whether the account
        /// is forced and appears in the account text.
        /// </summary>
        public decimal Credit
        {
            get { return _credit; }
            set
            {
                if (_credit != value)
                {
                    _credit = value;
                    SetProvider();
                }
            }
        }
        /// <summary>
        /// The currency is only used in the account text, but a change still reruns SetProvider to
        /// rebuild that text.
        /// </summary>
        public string Currency
        {
            get { return _currency; }
            set
            {
                if (_currency != value)
                {
                    _currency = value;
                    SetProvider();
                }
            }
        }



        /// <summary>
        /// Set by the taps, SetProvider, UpdateCardText and ValidMethodSelected. After ShowModal
        /// returns true, it holds the chosen method.
        /// </summary>
        public Payment.PaymentProvider SelectedProvider { get; set; }

        public ImageSource PaymentIcon { get; set; }
        public string SelectedText { get; set; }
        public bool SelectedTextVisible { get; set; }
        public bool ChangeMethodAllowed { get; set; }

        public PaymentSelector(ContentPage Page, bool Refill)
        {
            page = Page;
            refill = Refill;
            if (refill)
                Title = lang.Native("RefillFrom");
            else
                Title = lang.Native("PaymentForm");

            InitializeComponent();

            if (EnableBackButtonOverride == true)
            {
                // Leaving by the back button counts as a cancel: ShowModal wakes and returns
                // false.
                CustomBackButtonAction = async () =>
                {
                    _dialogOk = false;
                    waitHandle.Set();
                };
            }


            // Here Price and Credit are both still 0, so 0 >= 0 picks Credit. The SetProvider call
            // at the end of the constructor recomputes the choice by the same rule.
            if (_credit >= _price)
                SelectedProvider = Payment.PaymentProvider.Credit;
            else
                SelectedProvider = Settings.GetPaymentMethod();

            #region Tapped on account
            TapGestureRecognizer tap_Account = new TapGestureRecognizer();
            tap_Account.Tapped += async (s, e) =>
            {
                // AvailablePaymentMethod is a bit mask: 2 MobilePay, 4 PayPal, 8 account, 16 credit
                // card. A tap on a method whose bit is clear does nothing and does not release the
                // waiter.
                if ((AvailablePaymentMethod & 8) > 0)
                {
                    SelectedProvider = Payment.PaymentProvider.Credit;
                    // In refill mode the tap only picks the source for this top-up, so the saved
                    // default method is left unchanged.
                    if (!refill)
                        Settings.SetPaymentMethod(SelectedProvider);

                    PaymentIcon = ImageSource.FromResource("GarlaDor.Images.AccountFooter.png");
                    SelectedText = lang.Native("Account") + " " + _credit.ToString() + " " + _currency;
                    SelectedTextVisible = true;

                    // _dialogOk is written before Set, so ShowModal reads the result that belongs
                    // to this tap once it is released.
                    _dialogOk = true;
                    waitHandle.Set();
                }
            };
            layoutAccount.GestureRecognizers.Add(tap_Account);
            #endregion

            #region Tapped on CreditCard
            TapGestureRecognizer tap_Creditcard = new TapGestureRecognizer();
            tap_Creditcard.Tapped += async (s, e) =>
            {
                if ((AvailablePaymentMethod & 16) > 0)
                {
                    SelectedProvider = Payment.PaymentProvider.CreditCard;
                    if (!refill)
                        Settings.SetPaymentMethod(SelectedProvider);
                    PaymentIcon = ImageSource.FromResource("GarlaDor.Images.CreditcardFooter.png");

                    string cardending = "cardending";
                    // The masked text keeps the last four characters of the stored card ending;
                    // for example, 4242 gives ****4242.
                    if (Xamarin.Essentials.Preferences.ContainsKey(cardending) && Xamarin.Essentials.Preferences.Get(cardending, "") != "")
                    {
                        SelectedText = "****" + Xamarin.Essentials.Preferences.Get(cardending, "").Substring(Xamarin.Essentials.Preferences.Get(cardending, "").Length - 4);
                        SelectedTextVisible = true;
                    }
                    else
                        SelectedTextVisible = false;

                    _dialogOk = true;
                    waitHandle.Set();
                }
            };
            layoutCredit.GestureRecognizers.Add(tap_Creditcard);
            #endregion

            #region Tapped on Mobilepay
            TapGestureRecognizer tap_Mobilepay = new TapGestureRecognizer();
            tap_Mobilepay.Tapped += async (s, e) =>
            {
                if ((AvailablePaymentMethod & 2) > 0)
                {
                    SelectedProvider = Payment.PaymentProvider.MobilePay;
                    if (!refill)
                        Settings.SetPaymentMethod(SelectedProvider);
                    PaymentIcon = ImageSource.FromResource("GarlaDor.Images.MobilepayFooter.png");
                    SelectedTextVisible = false;

                    _dialogOk = true;
                    waitHandle.Set();
                }
            };
            // MobilePay and PayPal are shown only as images, so their taps are attached to the
            // images rather than to layouts.
            imgMobilepay.GestureRecognizers.Add(tap_Mobilepay);
            #endregion

            #region Tapped on Paypal
            TapGestureRecognizer tap_Paypal = new TapGestureRecognizer();
            tap_Paypal.Tapped += async (s, e) =>
            {
                if ((AvailablePaymentMethod & 4) > 0)
                {
                    SelectedProvider = Payment.PaymentProvider.PayPal;
                    if (!refill)
                        Settings.SetPaymentMethod(SelectedProvider);
                    PaymentIcon = ImageSource.FromResource("GarlaDor.Images.PaypalFooter.png");
                    SelectedTextVisible = false;

                    _dialogOk = true;
                    waitHandle.Set();
                }
            };
            imgPaypal.GestureRecognizers.Add(tap_Paypal);
            #endregion

            // Builds the initial icon and text from the saved method.
            SetProvider();

        }

        /// <summary>
        /// Re-reads the saved method and the stored card ending. It calls SetProvider only when the
        /// method is CreditCard and the masked text differs from what is shown. For example,
        /// ****1111 is shown while the stored ending is now 4242, or the ending was removed so
        /// cardText is null.
        /// </summary>
        public void UpdateCardText()
        {
            string cardending = "cardending";
            string cardText = null;
            SelectedProvider = Settings.GetPaymentMethod();
            if (Xamarin.Essentials.Preferences.ContainsKey(cardending) && Xamarin.Essentials.Preferences.Get(cardending, "") != "")
            {
                cardText = "****" + Xamarin.Essentials.Preferences.Get(cardending, "").Substring(Xamarin.Essentials.Preferences.Get(cardending, "").Length - 4);
            }

            if ((SelectedProvider == Payment.PaymentProvider.CreditCard) && (cardText != SelectedText))
                SetProvider();
        }
        /// <summary>
        /// Rebuilds the icon, text and ChangeMethodAllowed from the amounts and the saved method.
        /// For example, Price 50 and Credit 20 take the else branch and show the saved method,
        /// while Price 50 and Credit 80 force the account.
        /// </summary>
        private void SetProvider()
        {
            if (_credit >= _price)
            {
                PaymentIcon = ImageSource.FromResource("GarlaDor.Images.AccountFooter.png");
                SelectedText = lang.Native("Account") + " " + _credit.ToString() + " " + _currency;
                SelectedTextVisible = true;
                SelectedProvider = Payment.PaymentProvider.Credit;
                ChangeMethodAllowed = false;
            }
            else
            {
                ChangeMethodAllowed = true;
                // This reads the persisted choice. A tap made in refill mode is not saved, so its
                // selection is replaced here the next time an amount or the currency changes.
                SelectedProvider = Settings.GetPaymentMethod();
                
                switch (SelectedProvider)
                {
                    case Payment.PaymentProvider.Credit:
                        PaymentIcon = ImageSource.FromResource("GarlaDor.Images.AccountFooter.png");
                        SelectedText = lang.Native("Account") + " " + _credit.ToString() + " " + _currency;
                        SelectedTextVisible = true;
                        break;
                    case Payment.PaymentProvider.CreditCard:
                        PaymentIcon = ImageSource.FromResource("GarlaDor.Images.CreditcardFooter.png");
                        string cardending = "cardending";
                        if (Xamarin.Essentials.Preferences.ContainsKey(cardending) && Xamarin.Essentials.Preferences.Get(cardending, "") != "")
                        {
                            SelectedText = "****" + Xamarin.Essentials.Preferences.Get(cardending, "").Substring(Xamarin.Essentials.Preferences.Get(cardending, "").Length - 4);
                            SelectedTextVisible = true;
                        }
                        else
                        {
                            SelectedText = null;
                            SelectedTextVisible = false;
                        }
                        break;
                    case Payment.PaymentProvider.MobilePay:
                        PaymentIcon = ImageSource.FromResource("GarlaDor.Images.MobilepayFooter.png");
                        SelectedTextVisible = false;
                        break;
                    case Payment.PaymentProvider.PayPal:
                        PaymentIcon = ImageSource.FromResource("GarlaDor.Images.PaypalFooter.png");
                        SelectedTextVisible = false;
                        break;
                    // Covers Undefined or any unknown value: no icon and no text.
                    default:
                        PaymentIcon = null;
                        SelectedTextVisible = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Checks the saved method against the currently offered bits. A method saved earlier that
        /// is no longer offered, or Undefined, counts as not selected. Sufficient credit always passes.
        /// </summary>
        public bool ValidMethodSelected()
        {
            if (_credit >= _price)
            {
                SelectedProvider = Payment.PaymentProvider.Credit;
                return true;
            }

            SelectedProvider = Settings.GetPaymentMethod();

            if (SelectedProvider == Payment.PaymentProvider.Undefined)
                return false;

            if ((SelectedProvider == Payment.PaymentProvider.Credit) && ((AvailablePaymentMethod & 8) == 0))
                return false;

            if ((SelectedProvider == Payment.PaymentProvider.CreditCard) && ((AvailablePaymentMethod & 16) == 0))
                return false;

            if ((SelectedProvider == Payment.PaymentProvider.MobilePay) && ((AvailablePaymentMethod & 2) == 0))
                return false;

            if ((SelectedProvider == Payment.PaymentProvider.PayPal) && ((AvailablePaymentMethod & 4) == 0))
                return false;

            // Any other provider value falls through and counts as valid.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Cleared on each appearance, so a result from an earlier display cannot be returned
            // for this one.
            _dialogOk = false;

            // With enough credit, the balance is shown with two decimals (N2, so 20 shows as 20.00
            // in many cultures). Otherwise the row offers a top-up instead.
            if (_credit >= _price)
                textAccount.Text = lang.Native("Account") + " " + Credit.ToString("N2") + " " + Currency;
            else
                textAccount.Text = lang.Native("Account") + " " + lang.Native("FillUp");

            textCredit.Text = lang.Native("CreditCard");

            // The account row needs both bit 8 and non-refill mode. It stays hidden in refill mode
            // even when bit 8 is set, matching the count in OnSizeAllocated.
            if (((AvailablePaymentMethod & 8) > 0) && (!refill))
            {
                imgAccount.Source = ImageSource.FromResource("GarlaDor.Images.PaymentAccount.png");
                textAccount.TextColor = Color.Black;
                layoutAccount.IsVisible = true;
            }
            else
                layoutAccount.IsVisible = false;

            if ((AvailablePaymentMethod & 16) > 0)
            {
                imgCredit.Source = ImageSource.FromResource("GarlaDor.Images.PaymentCredit.png");
                textCredit.TextColor = Color.Black;
                layoutCredit.IsVisible = true;
            }
            else
                layoutCredit.IsVisible = false;

            if ((AvailablePaymentMethod & 2) > 0)
            {
                imgMobilepay.Source = ImageSource.FromResource("GarlaDor.Images.PaymentMobilepay.png");
                imgMobilepay.IsVisible = true;
            }
            else
                imgMobilepay.IsVisible = false;

            if ((AvailablePaymentMethod & 4) > 0)
            {
                imgPaypal.Source = ImageSource.FromResource("GarlaDor.Images.PaymentPaypal.png");
                imgPaypal.IsVisible = true;
            }
            else
                imgPaypal.IsVisible = false;

        }

        /// <summary>
        /// Reset drops a Set left over from an earlier use. The wait runs on a worker thread
        /// through Task.Run because the tap and back-button handlers that call Set run on the UI
        /// thread. Blocking that thread would keep them from ever running, so ShowModal would never
        /// return.
        /// </summary>
        public async Task<bool> ShowModal()
        {
            waitHandle.Reset();
            await page.Navigation.PushAsync(this);

            await Task.Run(() =>
            {
                return waitHandle.WaitOne();
            });

            await Navigation.PopAsync();
            // Detaches the page from its parent after it has been popped.
            Parent = null;
            return _dialogOk;
        }

        protected override void OnSizeAllocated(double Width, double Height)
        {
            base.OnSizeAllocated(Width, Height);

            // Both labels start 14 units left of the centre line; for example, a width of 400
            // gives a left margin of 186.
            textAccount.Margin = new Thickness((Width / 2.0) - 14, 0, 0, 0);
            textCredit.Margin = new Thickness((Width / 2.0) - 14, 0, 0, 0);

            // Counts the shown methods by the same rules as OnAppearing, so refill mode leaves out
            // the account.
            int count = 0;
            if (((AvailablePaymentMethod & 8) > 0) && (!refill))
                count++;
            if ((AvailablePaymentMethod & 16) > 0)
                count++;
            if ((AvailablePaymentMethod & 2) > 0)
                count++;
            if ((AvailablePaymentMethod & 4) > 0)
                count++;

            // Spacing shrinks as more methods are shown: a height of 600 with 3 methods gives 600
            // / 15 = 40 above and below. The check skips the case with nothing shown, where the
            // division by zero would give an infinite margin.
            if (count > 0)
                layoutButtons.Margin = new Thickness(0, (Height / (count * 5)), 0, (Height / (count * 5)));
        }
    }


}
