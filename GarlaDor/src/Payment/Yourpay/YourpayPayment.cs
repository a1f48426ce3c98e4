/*
 * Takes payment for a piece of equipment through a card-payment web service, either with a newly
 * entered card or with a stored card reference unlocked by a PIN. PerformPayment drives the flow.
 * It loads the master merchant id and fee from the backend, shows the card or PIN dialogs, then
 * calls TryToPayNewCard or TryToPayExistCard. Each of those follows a successful charge with
 * CaptureChainedPayment, which splits the amount between the master merchant and the merchant
 * given to SetMerchant. The card reference is kept in Preferences, encrypted by SaveCCRG with a
 * PIN-derived AES key and read back by GetCCRG, and every outcome is reported only through the
 * result callback.
 */
using GarlaDor.Equipment;
using GarlaDor.Message;
using GarlaDor.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using TinyIoC;
using Version.Plugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarlaDor.Payment.Yourpay
{
    public class YourpayPayment : PaymentManager
    {
        private Application _app;
        private Locale lang = TinyIoCContainer.Current.Resolve<Locale>();
        /// <summary>
        /// Stays empty until SetMerchant is called; it is sent as the chained merchant, the one
        /// receiving price minus fee, in both payment requests.
        /// </summary>
        private string _merchantId = "";
        /// <summary>
        /// Filled by FetchFeeDetails from the backend's payment options; it stays empty if that key
        /// is absent or the fetch throws.
        /// </summary>
        private string _masterMerchantId = "";
        /// <summary>
        /// Fee in currency units kept by the master merchant, while the chained merchant gets price
        /// minus this; FetchFeeDetails overwrites the 0.3 default when the backend supplies
        /// YourpayFeeAmount.
        /// </summary>
        private decimal _feeAmount = 0.3M;

        public YourpayPayment(Application app) => _app = app;

        /// <summary>
        /// Empty, and IsPaymentPossible below always returns true, so this provider never blocks a
        /// payment.
        /// </summary>
        public void ClearPayment()
        {
        }

        public bool IsPaymentPossible() => true;


        /// <summary>
        /// Maps a currency code, case-insensitively, to its ISO 4217 numeric code; any other code
        /// yields 0, and a null currency throws from ToUpper.
        /// </summary>
        int GetCurrValue(string currency)
        {
            switch (currency.ToUpper())
            {
                case "DKK": return 208;
                case "EUR": return 978;
                case "SEK": return 758;
                case "USD": return 840;
            }
            return 0;
        }

        /// <summary>
        /// Captures a chained payment, where the amount query field carries amountchained (the fee)
        /// and the amountchained field carries the rest, both in minor units truncated by the int
        /// cast.
        /// </summary>
        async Task<YourpayResponse> CaptureChainedPayment(string paymentId, decimal amount, string chainedpaymentid, decimal amountchained, string timeid)
        {
            // Example: amount 50.00 and fee 0.30 give amount=30 and amountchained=4970; a fee of
            // 0.305 would truncate to 30.
            var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(String.Format("https://webservice.yourpay.dk/v4/capture_payment?merchantid={0}&paymentid={1}&amount={2}&chainedpaymentid={3}&amountchained={4}&timeid={5}&chainedpayment=1", _masterMerchantId, paymentId, (int)(amountchained * 100), chainedpaymentid, (int)((amount - amountchained) * 100), timeid)));
            webRequest.ContentType = "application/json";
            webRequest.Method = "POST";
            webRequest.Timeout = 15000;
            webRequest.KeepAlive = false;
            try
            {
                // Network failure, timeout or a non-success HTTP status raise WebException, which
                // falls through to an empty response whose Success is false.
                using (WebResponse response = await webRequest.GetResponseAsync())
                    using (var stream = new StreamReader(response.GetResponseStream()))
                    {
                        // The body is parsed as JSON by the response constructor, and a parse
                        // error there is not a WebException, so it propagates to the caller.
                        return new YourpayResponse(stream.ReadToEnd());
                    }
            }
            catch (System.Net.WebException ex)
            {
                Console.WriteLine(".....no connection..." + ex.ToString());
            }

            return new YourpayResponse();
        }

        /// <summary>
        /// Authorizes the full price on the master merchant without auto-capture, marked as chained
        /// so that chainedamount, price minus fee, goes to _merchantId; ccrg is 1 only when
        /// saveCard is set.
        /// </summary>
        public async Task<YourpayResponse> TryToPayNewCard(decimal price, int currency, string orderId, CreditCardData cardData, bool saveCard)
        {
            var webRequest=(HttpWebRequest)WebRequest.Create(new Uri(String.Format("https://webservice.yourpay.dk/v4/process_payment?merchantid={0}&orderid={1}&amount={2}&currency={3}&"+
                "cardno={4}&expmonth={5}&expyear={6}&cvc={7}&cardholder={8}&ccrg={9}&autocapture=no&chainedpayment=1&chainedMerchantNumber={10}&chainedamount={11}",
                _masterMerchantId, orderId, (int)(price * 100),currency, Uri.EscapeDataString(cardData.CardNo), Uri.EscapeDataString(cardData.CardMonth), Uri.EscapeDataString(cardData.CardYear), Uri.EscapeDataString(cardData.CVC), Uri.EscapeDataString(cardData.CardOwner), saveCard ? 1 : 0, 
                _merchantId, (int)((price-_feeAmount)*100))));
            webRequest.ContentType = "application/json";
            webRequest.Method = "POST";
            webRequest.Timeout = 15000;
            webRequest.KeepAlive = false;
            try
            {
                using (WebResponse response = await webRequest.GetResponseAsync())
                    using (var stream = new StreamReader(response.GetResponseStream()))
                    {
                        YourpayResponse resp = new YourpayResponse(stream.ReadToEnd());
                        // The capture runs only after a successful authorization, and a failed
                        // capture's response is returned instead so the caller sees Success false.
                        if (resp.Success)
                        {
                            // Sends price as the total and the fee as the part kept, using
                            // PaymentId, ChainedPaymentId and TimeId from the authorization reply.
                            YourpayResponse chainedResp = await CaptureChainedPayment(resp.PaymentId, price, resp.ChainedPaymentId,_feeAmount,resp.TimeId.ToString());
                            if (!chainedResp.Success)
                                return chainedResp;
                        }
                        return resp;
                    }
            }
            catch (System.Net.WebException ex)
            {
                Console.WriteLine(".....no connection..." + ex.ToString());
            }

            return new YourpayResponse();
        }

        /// <summary>
        /// Charges a stored card by its reference with manual capture; currency goes as the code
        /// string, unlike the numeric code of TryToPayNewCard, and amount2 is price minus fee for
        /// _merchantId.
        /// </summary>
        public async Task<YourpayResponse> TryToPayExistCard(string ccrg, decimal price, string currency,string orderId)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(new Uri(String.Format("https://webservice.yourpay.dk/v4/rebilling_customer?MerchantID={0}&subscriptioncode={1}&amount={2}&manual_capture=1&alternative_currency={3}&cartid={4}&MerchantID2={5}&amount2={6}", _masterMerchantId, ccrg,(int)(price*100), currency,orderId,_merchantId,(int)((price - _feeAmount) * 100))));
            webRequest.ContentType = "application/json";
            webRequest.Method = "POST";
            webRequest.Timeout = 15000;
            webRequest.KeepAlive = false;
            try
            {
                using (WebResponse response = await webRequest.GetResponseAsync())
                    using (var stream = new StreamReader(response.GetResponseStream()))
                    {
                        YourpayResponse resp = new YourpayResponse(stream.ReadToEnd());
                        if (resp.Success)
                        {
                            // The rebilling reply's tid and tid2 are passed as the payment id and
                            // chained payment id for the capture.
                            YourpayResponse chainedResp = await CaptureChainedPayment(resp.TransId.ToString(), price, resp.TransId2.ToString(), _feeAmount,resp.TimeId.ToString());
                            if (!chainedResp.Success)
                                return chainedResp;
                        }
                        return resp;
                    }
            }
            catch (System.Net.WebException ex)
            {
                Console.WriteLine(".....no connection..." + ex.ToString());
            }

            return new YourpayResponse();
        }

        /// <summary>
        /// Wraps the card reference in JSON with a Magic marker, encrypts it with AES-128 in CBC
        /// mode using the MD5 hash of the PIN as both key and IV, and returns Base64; the marker
        /// lets GetCCRG tell a right PIN from a wrong one.
        /// </summary>
        private string SaveCCRG(string pin, string ccrg)
        {
            JsonObject card = new JsonObject();
            card.Add("Magic", "CCRG");
            card.Add("CCRG",ccrg);
            AesManaged cryptor = new AesManaged();
            cryptor.Mode = CipherMode.CBC;
            cryptor.BlockSize = 128;
            cryptor.KeySize = 128;
            cryptor.Key = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(pin));
            cryptor.IV = cryptor.Key;
            cryptor.Padding = System.Security.Cryptography.PaddingMode.None;
            //make sure the data size is N*16 
            byte[] dataBytes = Encoding.UTF8.GetBytes(card.ToString());
            // Rounds up to whole 16-byte blocks because PaddingMode is None: 37 bytes give N = 2 +
            // 1 = 3 and dataSize 48, while 32 bytes give N = 2.
            int N = (dataBytes.Length / 16) + (((dataBytes.Length) % 16 == 0) ? 0 : 1);
            int dataSize = N * 16; //pad data size with zeros at the end

            byte[] paddedBytes = new byte[dataSize];
            byte[] outputBytes=new byte[dataSize];

            // The tail of the buffer stays zero bytes, which GetCCRG strips after decrypting.
            dataBytes.CopyTo(paddedBytes, 0);//copy data bytes to the input bytes with padding
            //Encrypt
            cryptor.CreateEncryptor().TransformBlock(paddedBytes, 0, paddedBytes.Length, outputBytes, 0);
            // The ciphertext length is always a multiple of 16, which the single TransformBlock
            // call in GetCCRG depends on.
            return Convert.ToBase64String(outputBytes);
        }

        /// <summary>
        /// Reverses SaveCCRG with the same PIN-derived key; a wrong PIN gives bytes that fail to
        /// parse or lack the marker, and any exception there returns an empty string, which
        /// PerformPayment reads as a wrong PIN. Base64 decoding sits outside the try, so malformed
        /// stored data throws to the caller.
        /// </summary>
        private string GetCCRG(string pin, string cardData)
        {
            byte[] card = Convert.FromBase64String(cardData);
            AesManaged cryptor = new AesManaged();
            cryptor.Mode = CipherMode.CBC;
            cryptor.BlockSize = 128;
            cryptor.KeySize = 128;
            cryptor.Key = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(pin));
            cryptor.IV = cryptor.Key;
            cryptor.Padding = PaddingMode.None;
            byte[] clearBytes = new byte[card.Length];
            var decryptor = cryptor.CreateDecryptor(cryptor.Key, cryptor.IV);
            try
            {
                decryptor.TransformBlock(card, 0, card.Length, clearBytes, 0);
                // Removes the zero padding added by SaveCCRG before JSON parsing.
                JsonValue json = JsonValue.Parse(Encoding.UTF8.GetString(clearBytes).Replace("\0",""));
                if ((string)json["Magic"] == "CCRG")
                    return (string)json["CCRG"];
            }
            catch (Exception e)
            {

            }
            return "";
        }

        /// <summary>
        /// Missing keys leave the current values in place; any exception returns false, and
        /// PerformPayment does not check the result.
        /// </summary>
        private async Task<bool> FetchFeeDetails(Equipment.Equipment eq)
        {
            try
            {
                JsonValue json = JsonValue.Parse(await Equipment.BackendService.FetchPaymentOptions(eq));
                if (json.ContainsKey("YourpayMasterMerchantId"))
                    _masterMerchantId = (string)json["YourpayMasterMerchantId"];
                if (json.ContainsKey("YourpayFeeAmount"))
                    _feeAmount = (decimal)(float)json["YourpayFeeAmount"];
                return true;
            }
            catch (Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// Being async void, it cannot be awaited, so the callback is the only channel for the
        /// result; fee details are fetched before any dialog so the amounts use them.
        /// </summary>
        public async void PerformPayment(Equipment.Equipment eq, PaymentResultCallback resCallback)
        {
            // transId starts as a fresh GUID and is what the callback gets on cancel or error; a
            // successful charge replaces it with the service's tid.
            string orderId = Guid.NewGuid().ToString() + "-" + eq.RealMAC.ToString();
            string transId = Guid.NewGuid().ToString();
            string cardEnding="";
            string cardData = "";
            await FetchFeeDetails(eq);
            // Card data is read only when a card ending is stored, and an empty ending selects the
            // new-card path below.
            if (Preferences.ContainsKey(Settings.CardEnding))
            {
                cardEnding = Preferences.Get(Settings.CardEnding,"");
                if (Preferences.ContainsKey(Settings.CardData))
                    cardData = Preferences.Get(Settings.CardData, "");
            }
        
            bool success=false;

            if (String.IsNullOrEmpty(cardEnding))
            {
                CreditCard CardDialog = new CreditCard(eq,orderId);
                if (!await CardDialog.ShowModal(_app))
                {
                    resCallback?.Invoke(PaymentResult.Cancelled, orderId, transId, 0, "");
                    return;
                }

                string ccrg = "";
                // Currency is sent as the numeric code from GetCurrValue.
                var ypresponse = await TryToPayNewCard(eq.Price, GetCurrValue(eq.Currency),orderId, CardDialog.CardData, CardDialog.SaveCard);
                try
                {
                    // On failure the callback gets Error but execution continues; success stays
                    // false, so no second callback fires at the end.
                    if (ypresponse.Success)
                    {
                        success = true;
                        transId = ypresponse.TransId.ToString();
                        if (CardDialog.SaveCard)
                        {
                            ccrg = ypresponse.CCRG;
                            cardEnding = ypresponse.CardNo;
                        }
                    }
                    else
                        resCallback?.Invoke(PaymentResult.Error, orderId, transId, 0, ""); 
                }
                catch (Exception e)
                {
                    resCallback?.Invoke(PaymentResult.Error, orderId, transId, 0, "");
                    return;
                }
                // The card is stored only if the user asked and the service returned a reference;
                // the PIN is entered twice and must match, otherwise a toast is shown and nothing
                // is saved, with payment success unchanged.
                if (CardDialog.SaveCard && !String.IsNullOrEmpty(ccrg))
                {
                    PINEntry PinDialog = new PINEntry();
                    PinDialog.Message = lang.Native("CreatePINCode"); ;
                    PinDialog.CardEnding = "**** **** **** "+cardEnding.Substring(cardEnding.Length - 4);

                    if (await PinDialog.ShowModal(_app))
                    {
                        await Task.Delay(300);
                        string pin1 = PinDialog.PIN;
                        
                        PinDialog.Message = lang.Native("RepeatPINCode"); ;
                        if (await PinDialog.ShowModal(_app))
                        {
                            string pin2 = PinDialog.PIN;
                            if (pin1 != pin2)
                                XFToast.LongMessage(lang.Native("PinCodeErrorCardNotSaved"));
                            else
                            {
                                Preferences.Set(Settings.CardEnding, cardEnding);
                                Preferences.Set(Settings.CardData, SaveCCRG(pin1, ccrg));
                            }
                        }
                    }

                }
            }
            else
            {
                string ccrg = "";
                PINEntry PinDialog = new PINEntry(eq,orderId);
                PinDialog.CardEnding = "**** **** **** " + cardEnding.Substring(cardEnding.Length - 4);

                // Allows three PIN attempts, with i counting the retries left: 2, 1, then 0; each
                // wrong PIN shows that count and loops again.
                for (int i = 2; i >= 0; i--)
                {
                    if (!await PinDialog.ShowModal(_app))
                    {
                        resCallback?.Invoke(PaymentResult.Cancelled, orderId, transId, 0, "");
                        return;
                    }
                    await Task.Delay(300);

                    ccrg = GetCCRG(PinDialog.PIN, cardData);
                    // Breaks on a readable reference, or after the third wrong PIN when i is 0 and
                    // ccrg is still empty.
                    if (!String.IsNullOrEmpty(ccrg) || i <= 0)
                        break;
                    string msg = string.Format(lang.Native("WrongPinCodeTryAgain"),i);
                    InputAlertDialogBase dlgBase = new InputAlertDialogBase(lang.Native("Error"), msg);
                    dlgBase.ShowPopup();
                }
                // Exhausting the attempts removes the stored card, so the next payment takes the
                // new-card path, and is reported as Cancelled rather than Error.
                if (!String.IsNullOrEmpty(ccrg))
                {
                    ConfirmPay DlConfirmPay = new ConfirmPay(eq,orderId);
                    DlConfirmPay.CardEnding = "**** **** **** " + cardEnding.Substring(cardEnding.Length - 4); 
                    if (!await DlConfirmPay.ShowModal(_app))
                    {
                        resCallback?.Invoke(PaymentResult.Cancelled, orderId, transId, 0, "");
                        return;
                    }
                    // Passes eq.Currency as a code string, not the numeric code used by the
                    // new-card path.
                    var response = await TryToPayExistCard(ccrg, eq.Price, eq.Currency,orderId);
                    try
                    { 
                        if (response.Success)
                        {
                            success = true;
                            transId = response.TransId.ToString();
                        }
                        else
                            resCallback?.Invoke(PaymentResult.Error, orderId, transId, 0, "");
                    }
                    catch (Exception e)
                    {
                        resCallback?.Invoke(PaymentResult.Error, orderId, transId, 0, "");
                        return;
                    }
                }
                else
                {
                    Preferences.Remove(Settings.CardEnding);
                    Preferences.Remove(Settings.CardData);
                    resCallback?.Invoke(PaymentResult.Cancelled, orderId, transId, 0, "");
                }
            }
            // Success is reported once here, with the fee as the amount argument.
            if (success)
                resCallback?.Invoke(PaymentResult.Success, orderId, transId, _feeAmount, "");
        }

        public void RequestPaymentInstall()
        {

        }

   
        /// <summary>
        /// Sets the merchant that receives price minus fee; until it is called, an empty id is
        /// sent.
        /// </summary>
        public void SetMerchant(string merchantId) => _merchantId = merchantId;
    }
}
