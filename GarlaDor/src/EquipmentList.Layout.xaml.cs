/*
 * Sizes and positions the equipment page's controls from the allocated page size, places the busy
 * spinner, and turns typed price text into a bounded equipment price. When the price field loses
 * focus, the text is parsed, `setEquipmentPrice` clamps it and may round it, and the field is then
 * rewritten from the stored price. Showing the page restarts Bluetooth scanning and shows the
 * slide menu again if it was open.
 */
using GarlaDor.Equipment;
using GarlaDor.Resources;
using SlideOverKit;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarlaDor
{
    public partial class EquipmentList : MenuContainerPage
    {
        #region Layout
        /// <summary>
        /// Only `busy` affects the result: it toggles the backdrop and the spinner. The spinner is
        /// re-placed on every call using the current control positions.
        /// </summary>
        private void SetBusy(bool busy, string msg1, string msg2, bool cancel)
        {
            // Y is proportional: the pixel offset below btnLayout and layoutText is divided by
            // detailView.Height. Width and height of AutoSize keep the spinner's own size.
            Rectangle rect = new Rectangle(0.5,
            ((btnLayout.Y + layoutText.Y + actInd.Height / 2 + 35) / detailView.Height),
            AbsoluteLayout.AutoSize,
            AbsoluteLayout.AutoSize);
            AbsoluteLayout.SetLayoutBounds(actInd, rect);
            actIndBackground.IsVisible = busy;
            actInd.IsVisible = busy;
            actInd.IsRunning = busy;
        }

        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            BLE.BLEManager.Inst.CancelConnect(SingleEq.Eq.Guid);
        }

        private void ecPrice_Unfocused(object sender, FocusEventArgs e)
        {
            // Price edits are ignored when no equipment is available.
            if (EquipmentAvailable)
            {
                decimal price = SingleEq.Eq.Price;

                // If the text does not parse as a decimal, the current price is kept.
                try
                {
                    price = decimal.Parse(ecPrice.Text);
                }
                catch (Exception) { }

                setEquipmentPrice(price);

                // The field is rewritten from the stored price, so a clamped or rounded value
                // shows up in two-decimal form.
                ecPrice.Text = SingleEq.Eq.Price.ToString("N2");
            }
        }

        private void setEquipmentPrice(decimal price)
        {
            decimal maxPrice = 100;
            if (SingleEq.Eq.Connectable)
                maxPrice = 500;

            // A negative price becomes 1, not 0.
            if (price < 0)
                price = 1;
            if (price > maxPrice)
                price = maxPrice;

            // Click-type prices are rounded down to a whole number of unit prices. For example,
            // price 7.5 with UnitPrice 2 gives steps 3 and price 6.
            if(this.SingleEq.Eq.Type == EquipmentType.ClickMulti || this.SingleEq.Eq.Type == EquipmentType.ClickOnceTime)
            {
                int steps = (int)(price / SingleEq.Eq.UnitPrice);
                price = SingleEq.Eq.UnitPrice * steps;
            }

            this.SingleEq.Eq.Price = price;

            // Runs only after the new price is stored.
            UpdatePaymentProvider();
        }
        #endregion

        protected override void OnAppearing()
        {
            base.OnAppearing();

            BLE.BLEManager.Inst.StartScanning();
            BLE.BLEManager.Inst.ResumeScanning();

            // Reopens the slide menu when the page reappears with the menu marked as shown.
            if (SlideMenu.IsShown)
                ShowMenu();
        }

        protected override void OnSizeAllocated(double Width, double Height)
        {
            base.OnSizeAllocated(Width, Height);

            // For example, a width of 400 gives FontSize 20 and ImageSize about 72.7.
            FontSize = Width / 20;
            ImageMargin.Right = Width / 12;
            ImageMargin.Left = Width / 18;
            ImageSize = Width / 5.5;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // This changes only the local `Height`, so every height-based size below uses the
                // reduced value. For example, 800 becomes 720, and the label font becomes about
                // 23.4.
                Height = Height - 80;
            }

            // With the picker visible, the image, buttons and padding get smaller shares of the
            // height to leave room for it.
            if (pickerPrice.IsVisible)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    layoutImage.HeightRequest = Height / 10;
                    imgContinue.HeightRequest = Height / 16;
                    btnUnlock.HeightRequest = Height / 16;
                }
                else
                {
                    layoutImage.HeightRequest = Height / 7.5;
                    imgContinue.HeightRequest = Height / 15;
                    btnUnlock.HeightRequest = Height / 15;
                }

                layoutImage.Padding = new Thickness(10, Height / 21, 10, Height / 40);
                btnLayout.Padding = new Thickness(0, Height / 30, 0, 5);
                layoutText.Margin = new Thickness(0, 0, 0, Height / 38);

                pickerPrice.FontSize = Height / 30.8;
                pickerPrice.HeightRequest = Height / 5.15;
            }
            else
            {
                layoutImage.HeightRequest = Height / 5.2;

                layoutImage.Padding = new Thickness(10, Height / 17.6, 10, Height / 30.8);
                btnLayout.Padding = new Thickness(0, Height / 20.5, 0, 5);
                layoutText.Margin = new Thickness(0, 0, 0, Height / 30.8);

                imgContinue.HeightRequest = Height / 12.3;
                btnUnlock.HeightRequest = Height / 12.3;
            }

            // The label and entry fonts use the same ratio whether or not the picker is visible.
            lblName.FontSize = Height / 30.8;
            lblPrice.FontSize = Height / 30.8;
            lblPriceValue.FontSize = Height / 30.8;
            lblCurrency.FontSize = Height / 30.8;
            lblDescription.FontSize = Height / 30.8;
            ecPrice.FontSize = Height / 30.8;


            imgLogo.HeightRequest = Width / 11;
            imgHelp.Margin = new Thickness(Width / 9, 15, 15, 15);
            imgOverflow.Margin = new Thickness(5, 20, Width / 9, 20);
        }
    }
}
