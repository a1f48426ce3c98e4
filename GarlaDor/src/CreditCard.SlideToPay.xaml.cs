/*
 * Validates the card details typed into the payment form once the slide-to-pay control finishes,
 * and hands the result to whatever is waiting on this page. Each failed check resets the slider,
 * shows a localized error popup and leaves without signalling. When every check passes, the values
 * are stored in the shared `_card` object, `_dialogOk` is set and `waitHandle` is released.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarlaDor.Resources;

namespace GarlaDor
{
    public partial class CreditCard : CustomContentPage
    {

        public delegate void ClosingDelegate();
        

        /// <summary>
        /// Runs as an async void event handler, so the checks run in a fixed order and the first
        /// failure ends the attempt.
        /// </summary>
        private async void sliderPayView_Completed(object sender, EventArgs e)
        {
           
                try
                {
                    // Spaces are stripped first, so "4111 1111 1111 1111" is checked as 16 digits.
                    var CardNo = edCardNo.Text.Replace(" ", "");

                    // The checks short-circuit: `CreditNoOk` runs first, then the 13-character
                    // minimum, then the Luhn checksum.
                    if (!CreditNoOk(CardNo) || CardNo.Length < 13 || !LuhnOk(CardNo))
                    {
                        // Resetting the slider lets the user slide again after correcting the
                        // input.
                        sliderPayView.Reset();
                        InputAlertDialogBase alertDialog = new InputAlertDialogBase(lang.Native("Error"), lang.Native("WrongCardNumberFormat"));
                        await alertDialog.ShowPopup();
                        return;
                    }

                    int mm = 0;
                    // "13", "0" or a non-number such as "ab" is rejected; only 1 to 12 passes.
                    if (string.IsNullOrEmpty(edMM.Text) || !int.TryParse(edMM.Text, out mm) || mm < 1 || mm > 12)
                    {
                        sliderPayView.Reset();
                        InputAlertDialogBase alertDialog = new InputAlertDialogBase(lang.Native("Error"), lang.Native("WrongMonth"));
                        await alertDialog.ShowPopup();
                        return;

                    }

                    _card.CardYear = edYY.Text;
                    // Only the length is checked here, so any two or more characters are accepted.
                    if (string.IsNullOrEmpty(edYY.Text) || _card.CardYear.Length < 2)
                    {
                        sliderPayView.Reset();
                        InputAlertDialogBase alertDialog = new InputAlertDialogBase(lang.Native("Error"), lang.Native("WrongYear"));
                        await alertDialog.ShowPopup();
                        return;
                    }

                    _card.CVC = edCVV.Text;
                    if (string.IsNullOrEmpty(edCVV.Text) || _card.CVC.Length < 3)
                    {
                        sliderPayView.Reset();
                        InputAlertDialogBase alertDialog = new InputAlertDialogBase(lang.Native("Error"), lang.Native("WrongCVV"));
                        await alertDialog.ShowPopup();
                        return;
                    }

                    _card.CardOwner = edCardOwner.Text;
                    if (string.IsNullOrEmpty(edCardOwner.Text) || _card.CardOwner.Length < 5)
                    {
                        sliderPayView.Reset();
                        InputAlertDialogBase alertDialog = new InputAlertDialogBase(lang.Native("Error"), lang.Native("CardOwnerDataError"));
                        await alertDialog.ShowPopup();
                        return;

                    }

                    _card.CardNo = CardNo;
                    _card.CardMonth = edMM.Text;
                }
                catch (Exception)
                {
                    // Any exception thrown above, such as a null entry text, is reported as a card
                    // number format error.
                    sliderPayView.Reset();
                    InputAlertDialogBase alertDialog = new InputAlertDialogBase(lang.Native("Error"), lang.Native("WrongCardNumberFormat"));
                    await alertDialog.ShowPopup();
                    return;
                }

                

                // The flag is set before the handle is released, so the waiting code reads the
                // result.
                _dialogOk = true;
                waitHandle.Set();

            
        }
    }
}
