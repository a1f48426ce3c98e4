/*
 * Runs a modal payment page that collects a card number, expiry month and year, security code and
 * owner name, then hands the result back to the caller. ShowModal pushes the page and parks a
 * thread-pool task on an auto-reset wait handle; a Pay click that passes validation, or the
 * overridden back action, sets the handle, after which the page is popped and _dialogOk is
 * returned. Validation stops at the first failing field, which gets a thick red border and focus.
 * The CreditCardData struct holds the identifiers and registers the order and equipment id strings
 * in the current TinyIoC container.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TinyIoC;
using GarlaDor.Equipment;
using GarlaDor.Resources;
using System.Threading;
using Xamarin.Essentials;

namespace GarlaDor
{
    public partial struct CreditCardData
    {
        #region private fields
        string orderid = "";
        string eqid = "";
        string userid = "";            // The user ID issued by MobilePay in the initial HTTP response headers
        string agreementid = "";       // The agreement ID issued by MobilePay in the initial HTTP response headers
        string secret = "";            // The secret key used in checksum calculation (do not include in live app!)
        string key = "";
        #endregion

        public CreditCardData(GarlaDor.Equipment.Equipment eq, string orderId, string EquipmentId, string UserID, string AgreementID, string Secret, string Key)
        {
            // Null arguments are swapped for empty strings before storing, so these five fields
            // never hold null; orderId is not coalesced.
            EquipmentId = EquipmentId ?? "";
            UserID = UserID ?? "";
            AgreementID = AgreementID ?? "";
            Secret = Secret ?? "";
            Key = Key ?? "";

            // Each Register call puts a string instance into the shared container with no name,
            // then the value is also kept in the struct field.
            TinyIoCContainer.Current.Register(orderId);
            orderid = orderId;
            TinyIoCContainer.Current.Register(EquipmentId);
            eqid = EquipmentId;
            userid = UserID;            // The user ID issued by MobilePay in the initial HTTP response headers
            agreementid = AgreementID;       // The agreement ID issued by MobilePay in the initial HTTP response headers
            secret = Secret;            // The secret key used in checksum calculation (do not include in live app!)
            key = Key;
        }

        /// <summary>
        /// Id to the Order
        /// </summary>
        public string orderId
        {
            get
            {
                return orderid;
            }
        }
        /// <summary>
        /// The GUID of the equipment.
        /// </summary>
        public string equipmentId
        {
            get
            {
                return eqid;
            }
        }
    }


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditCard : CustomContentPage
    {
        /// <summary>
        /// Resolved once per page instance; Handle_cbSaveCardChanged uses it for the localized Yes
        /// and No label text.
        /// </summary>
        Locale lang = TinyIoCContainer.Current.Resolve<Locale>();
        public event ClosingDelegate DialogClosing;

        /// <summary>
        /// Starts unsignaled; AutoReset releases one waiter and clears itself, so a Set that
        /// happens before WaitOne is kept until ShowModal consumes it.
        /// </summary>
        EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

        bool SizeAdjusted;

        bool _dialogOk;
        CreditCardData _card;

        public CreditCard(Equipment.Equipment eq, string orderid)
        {
            InitializeComponent();

            if (EnableBackButtonOverride)
            {
                // Clears the card and the result before signalling, so ShowModal returns false and
                // CardData reads as the default struct.
                CustomBackButtonAction = async () =>
                {
                    _card = default;
                    _dialogOk = false;
                    waitHandle.Set();
                };
            }

            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                cbSaveCard.SwitchOnColor = Xamarin.Forms.Color.FromHex("#8AC43F");
                cbSaveCard.SwitchOffColor = Xamarin.Forms.Color.FromHex("#E2E2E2");
            }
            else
            {
                cbSaveCard.SwitchOnColor = Xamarin.Forms.Color.FromHex("#309000");
                cbSaveCard.SwitchOffColor = Xamarin.Forms.Color.DarkGray;
            }
            cbSaveCard.SwitchThumbColor = Xamarin.Forms.Color.LightGray;

        }

        public CreditCardData CardData
        {
            get
            {
                return _card;
            }
        }

        public bool SaveCard
        {
            get
            {
                return cbSaveCard.IsToggled;
            }
        }

        public async Task<bool> ShowModal(Xamarin.Forms.Application app)
        {
            // PushAsync returns once the page is shown, and the call then waits below for Pay or
            // back.
            await app.MainPage.Navigation.PushAsync(this);

            // WaitOne runs inside Task.Run so the blocking wait holds a pool thread and not the UI
            // thread, which must stay free to deliver the Pay click.
            await Task.Run(() => waitHandle.WaitOne());

            await this.Navigation.PopAsync();

            // Detaches the popped page from its parent once navigation has removed it.
            Parent = null;

            return _dialogOk;
        }

        /// <summary>
        /// Each pattern is anchored at both ends, so the input must be digits only with no spaces
        /// or dashes. For example, Visa allows 13 or 16 digits starting with 4, MasterCard 16
        /// digits starting 51 to 55, and Amex 15 digits starting 34 or 37.
        /// </summary>
        private bool CreditNoOk(string cardNo)
        {
            Regex visa = new Regex("^4[0-9]{12}(?:[0-9]{3})?$");
            Regex masterCard = new Regex("^5[1-5][0-9]{14}$");
            Regex amex = new Regex("^3[47][0-9]{13}$");
            Regex dinersClub = new Regex("^3(?:0[0-5]|[68][0-9])[0-9]{11}$");
            Regex discover = new Regex("^6(?:011|5[0-9]{2})[0-9]{12}$");
            Regex jcb = new Regex("^(?:2131|1800|35\\d{3})\\d{11}$");

            if ((visa.Match(cardNo).Success) || (masterCard.Match(cardNo).Success) || (amex.Match(cardNo).Success) || (dinersClub.Match(cardNo).Success) || (discover.Match(cardNo).Success) || (jcb.Match(cardNo).Success)) return true;
            return false;

        }


        /// <summary>
        /// Reverses the digits, keeps even positions and doubles odd ones, subtracting 9 from
        /// doubles above 9. For "79927398713", the kept digits sum to 42 and the doubled ones to
        /// 28, so 70 % 10 == 0 and it passes. The c - 48 step turns an ASCII digit character into
        /// its value.
        /// </summary>
        private static bool LuhnOk(string digits)
        {
            if (!digits.All(char.IsDigit))
                return false;

            return (digits
              .Reverse()
               .Select(c => c - 48)
              .Select((thisNum, i) => i % 2 == 0 ? thisNum : ((thisNum *= 2) > 9 ? thisNum - 9 : thisNum))
              .Sum() % 10 == 0);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Resets the result each time the page appears, so it only turns true after a
            // successful Pay.
            _dialogOk = false;
        }

        async void Handle_PayClicked(object sender, System.EventArgs e)
        {
            // The empty check runs first because an empty string would pass the Luhn test with a
            // sum of zero.
            if (String.IsNullOrEmpty(edCardNo.Text) || !CreditNoOk(edCardNo.Text) || LuhnOk(edCardNo.Text) == false)
            {
                edCardNo.BorderWidth = 2.0;
                edCardNo.BorderColor = Color.Red;
                edCardNo.Focus();
                return;
            }
            else
            {
                edCardNo.BorderWidth = 0.5;
                edCardNo.BorderColor = Color.Gray;
            }
            // TryParse accepts a leading zero, so "07" becomes 7; anything outside 1 to 12 or
            // non-numeric is rejected.
            if (!Int32.TryParse(edMM.Text, out int month) || month < 1 || month > 12)
            {
                edMM.BorderWidth = 2.0;
                edMM.BorderColor = Color.Red;
                edMM.Focus();
                return;
            }
            else
            {
                edMM.BorderWidth = 0.5;
                edMM.BorderColor = Color.Gray;
            }
            // The code is three digits, or four on some cards; a leading zero counts.
            if (edCVV.Text == null || !Regex.IsMatch(edCVV.Text, "^[0-9]{3,4}$"))
            {
                edCVV.BorderWidth = 2.0;
                edCVV.BorderColor = Color.Red;
                edCVV.Focus();
                return;
            }
            else
            {
                edCVV.BorderWidth = 0.5;
                edCVV.BorderColor = Color.Gray;
            }
            if (String.IsNullOrEmpty(edCardOwner.Text) == true)
            {
                edCardOwner.BorderWidth = 2.0;
                edCardOwner.BorderColor = Color.Red;
                edCardOwner.Focus();
                return;
            }
            else
            {
                edCardOwner.BorderWidth = 0.5;
                edCardOwner.BorderColor = Color.Gray;
            }

            // The card, then _dialogOk, must be set before the handle is signalled, because
            // ShowModal reads _dialogOk as soon as it wakes.
            _card = new CreditCardData(
                                       null,
                                       "TODO - OrderID",

                                       "TODO - equipmentId",
                                       "TODO - UserID",          // The user ID issued by MobilePay in the initial HTTP response headers
                                       "TODO - AgreementID",     // The agreement ID issued by MobilePay in the initial HTTP response headers
                                       "TODO - Secret",          // The secret key used in checksum calculation (do not include in live app!)
                                       "TODO - Key"
                                    );

            _dialogOk = true;

            waitHandle.Set();
        }

        void OnCardNumberChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Auto-advance: the 19th character of the card number moves focus to the month field.
            if (edCardNo.Text.Length > 18) edMM.Focus();
        }

        void OnMonthChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Two month characters move focus to the year field.
            if (edMM.Text.Length > 1) edYY.Focus();
        }

        void OnYearChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Two year characters move focus to the security code field.
            if (edYY.Text.Length > 1) edCVV.Focus();
        }

        void OnCodeChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // The third code character moves focus to the owner field.
            if (edCVV.Text.Length > 2) edCardOwner.Focus();
        }

        void OnOwnerChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
        }

        void Handle_cbSaveCardChanged(object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            // The label next to the switch follows its state, showing the localized word.
            if (cbSaveCard.IsToggled) lblSaveCardYesNo.Text = lang.Native("Yes"); else lblSaveCardYesNo.Text = lang.Native("No");
        }

        protected override void OnSizeAllocated(double Width, double Height) //must be called when the width and height of the element do change
        {
            base.OnSizeAllocated(Width, Height); //must be called

            // The flag limits the margin change to the first size allocation; a page taller than
            // 600 units gets a 150-unit bottom margin.
            if (this.SizeAdjusted == false)
            {
                this.SizeAdjusted = true;
                if (Height > 600) layoutMain.Margin = new Thickness(0, 0, 0, 150);
            }

        }

    }
}
