/*
 * Runs card payments for one piece of equipment against a remote payment HTTP API and can keep a
 * card for later payments. PerformPayment is the entry point. With no saved card it shows a card
 * popup, captures the authorised transaction and may offer to store the card. With a saved card it
 * asks for a PIN, decrypts the stored reference and charges it through TryToPayExistCard or
 * TryToPayFromPrevTrans, which both capture through CapturePayment. SaveCardId and GetCardId
 * encrypt and decrypt that reference under a PIN-derived key. SetKeys and SetMerchant must be
 * called first.
 */
using Newtonsoft.Json;
using GarlaDor.Equipment;
using GarlaDor.Message;
using GarlaDor.Payment.Yourpay;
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
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarlaDor.Payment
{
    /// <summary>
    /// Implements PaymentManager; ClearPayment and RequestPaymentInstall do nothing and
    /// IsPaymentPossible returns true unconditionally, so all work happens in PerformPayment and
    /// the request helpers it calls.
    /// </summary>
    public class PayLikePayment : PaymentManager
    {
        /// <summary>
        /// Static, so shared by every instance and set only through SetKeys; _apiKey becomes the
        /// password half of the Basic auth on every request, and _publicKey is handed to the
        /// equipment for the card popup.
        /// </summary>
        private static string _publicKey = "";
        private static string _apiKey = "";
        /// <summary>
        /// Read once when the type initialises; the environment variable, when set, replaces the
        /// default API root, and every request path is appended to it.
        /// </summary>
        private static readonly string BaseURL = Environment.GetEnvironmentVariable("GARLADOR_PAYLIKE") ?? "https://api.paylike.io";

        private Application _app;
        /// <summary>
        /// Set at the start of PerformPayment; the request methods read its Id when logging and
        /// pass it to each PayLikeResponse, so they rely on PerformPayment having set it first.
        /// </summary>
        private Equipment.Equipment _eq;
        /// <summary>
        /// Resolved from the TinyIoC container at construction, so Locale must be registered before
        /// a PayLikePayment is created.
        /// </summary>
        private Locale lang = TinyIoCContainer.Current.Resolve<Locale>();
        /// <summary>
        /// Embedded in the transaction-creation URL for saved-card payments; set through
        /// SetMerchant.
        /// </summary>
        private string _merchantId = "";

        public PayLikePayment(Application app)
        {
            _app = app;
        }

        /// <summary>
        /// Does nothing; the only per-payment field, _eq, is overwritten by each PerformPayment
        /// call.
        /// </summary>
        public void ClearPayment()
        {

        }

        public bool IsPaymentPossible()
        {
            return true;
        }

        /// <summary>
        /// Fetches one transaction by id; PerformPayment uses the parsed CardId, CardEnding and
        /// CardStart when saving a card. HttpWebRequest reports error HTTP statuses as
        /// WebException, so those also end in the default response below.
        /// </summary>
        private async Task<PayLikeResponse> GetTransactionDetails(string transId)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(string.Format(BaseURL + "/transactions/{0}", transId)));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "GET";
            // 15000 ms timeout; KeepAlive off so each call opens a new connection instead of
            // reusing one.
            httpWebRequest.Timeout = 15000;
            httpWebRequest.KeepAlive = false;

            // Basic auth with an empty user name and the API key as password: ":" plus the key,
            // taken as ISO-8859-1 bytes and then Base64-encoded.
            string authInfo = ":" + _apiKey;
            authInfo = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(authInfo));
            httpWebRequest.Headers.Add("Authorization", "Basic " + authInfo);

            try
            {
                using (var webResponse = await httpWebRequest.GetResponseAsync())
                {
                    using (var reader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        // The status code and raw body go to PayLikeResponse, which decides
                        // Success and parses the fields callers read.
                        return new PayLikeResponse(((HttpWebResponse)webResponse).StatusCode, reader.ReadToEnd(), _eq);
                    };
                }
            }
            catch (WebException ex)
            {
                BackendService.LogEvent(SystemEvent.Debug(SystemEvent.ExceptionEvent, "PayLike GetTransactionDetails: " + ex.Message, transId, _eq.Id));
                Console.WriteLine(".....no connection..." + ex.ToString());
            };

            // Reached only after a WebException; callers test Success on this default response
            // rather than receiving an exception.
            return new PayLikeResponse();
        }

        /// <summary>
        /// Captures an already authorised transaction for the given amount; used after the popup
        /// authorises a new card and inside both saved-card payment methods.
        /// </summary>
        private async Task<PayLikeResponse> CapturePayment(string transId, decimal amount)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(string.Format(BaseURL + "/transactions/{0}/captures", transId)));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";
            httpWebRequest.Timeout = 15000;
            httpWebRequest.KeepAlive = false;

            string authInfo = ":" + _apiKey;
            authInfo = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(authInfo));
            httpWebRequest.Headers.Add("Authorization", "Basic " + authInfo);

            var json = new JsonObject();
            // Amount is sent in minor units and truncated by the int cast: 25.00 becomes 2500,
            // while 12.345 becomes 1234.5 and then 1234.
            json.Add("amount", (int)(amount * 100));

            try
            {
                // The body is written synchronously, and disposing the writer closes the request
                // stream so the body is complete before the response is awaited.
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(json.ToString());
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                using (var webResponse = await httpWebRequest.GetResponseAsync())
                {
                    using (var reader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        return new PayLikeResponse(((HttpWebResponse)webResponse).StatusCode, reader.ReadToEnd(), _eq);
                    };
                }
            }
            catch(WebException ex)
            {
                BackendService.LogEvent(SystemEvent.Debug(SystemEvent.ExceptionEvent, "PayLike CapturePayment: " + ex.Message, "", _eq.Id));
                Console.WriteLine(".....no connection..." + ex.ToString());
            };

            return new PayLikeResponse();
        }

        /// <summary>
        /// Charges a stored card id: creates a transaction under _merchantId, then captures it.
        /// When authorisation succeeds but capture fails, the capture result is returned so the
        /// caller sees failure; otherwise the authorisation response, carrying its TransId, is
        /// returned.
        /// </summary>
        public async Task<PayLikeResponse> TryToPayExistCard(string cardId, decimal price, string currency, string orderId)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(string.Format(BaseURL + "/merchants/{0}/transactions", _merchantId)));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";
            httpWebRequest.Timeout = 15000;
            httpWebRequest.KeepAlive = false;

            string authInfo = ":" + _apiKey;
            authInfo = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(authInfo));
            httpWebRequest.Headers.Add("Authorization", "Basic " + authInfo);

            var json = new JsonObject();
            json.Add("cardId", cardId);
            json.Add("currency", currency);
            json.Add("amount", (int)(price * 100));
            
            // The order id travels in the custom object so the created transaction can be matched
            // to this order.
            var custom = new JsonObject(
                new KeyValuePair<string, JsonValue>("orderId", orderId)
            );
            json.Add("custom", custom);

            try
            {
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(json.ToString());
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                using (var response = await httpWebRequest.GetResponseAsync())
                {
                    using (var stream = new StreamReader(response.GetResponseStream()))
                    {
                        PayLikeResponse resp = new PayLikeResponse(((HttpWebResponse)response).StatusCode, stream.ReadToEnd(), _eq);
                        if (resp.Success)
                        {
                            // Capture uses the same price as the authorisation, so the full
                            // authorised amount is taken.
                            var captureResult = await CapturePayment(resp.TransId, price);
                            if (!captureResult.Success)
                                return captureResult;
                        }
                        return resp;
                    };
                }
            }
            catch (WebException ex)
            {
                BackendService.LogEvent(SystemEvent.Debug(SystemEvent.ExceptionEvent, "PayLike TryToPayExistCard: " + ex.Message, orderId, _eq.Id));
                Console.WriteLine(".....no connection..." + ex.ToString());
            };

            return new PayLikeResponse();
        }

        /// <summary>
        /// Same flow as TryToPayExistCard, but the new transaction references an earlier
        /// transaction id instead of a card id; the body carries transactionId in place of cardId.
        /// </summary>
        public async Task<PayLikeResponse> TryToPayFromPrevTrans(string transId, decimal price, string currency, string orderId)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(string.Format(BaseURL + "/merchants/{0}/transactions", _merchantId)));
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";
            httpWebRequest.Timeout = 15000;
            httpWebRequest.KeepAlive = false;

            string authInfo = ":" + _apiKey;
            authInfo = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(authInfo));
            httpWebRequest.Headers.Add("Authorization", "Basic " + authInfo);

            var json = new JsonObject();
            json.Add("transactionId", transId);
            json.Add("currency", currency);
            json.Add("amount", (int)(price * 100));

            var custom = new JsonObject(
                new KeyValuePair<string, JsonValue>("orderId", orderId)
            );
            json.Add("custom", custom);

            try
            {
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(json.ToString());
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                using (var response = await httpWebRequest.GetResponseAsync())
                {
                    using (var stream = new StreamReader(response.GetResponseStream()))
                    {
                        PayLikeResponse resp = new PayLikeResponse(((HttpWebResponse)response).StatusCode, stream.ReadToEnd(), _eq);
                        if (resp.Success)
                        {
                            var captureResult = await CapturePayment(resp.TransId, price);
                            if (!captureResult.Success)
                                return captureResult;
                        }
                        return resp;
                    };
                }
            }
            catch (WebException ex)
            {
                BackendService.LogEvent(SystemEvent.Debug(SystemEvent.ExceptionEvent, "PayLike TryToPayFromPrevTrans: " + ex.Message, orderId, _eq.Id));
                Console.WriteLine(".....no connection..." + ex.ToString());
            };
            
            return new PayLikeResponse();
        }

        /// <summary>
        /// Builds the encrypted string stored in Preferences. A non-empty cardId wins over transId;
        /// with both empty the JSON is an empty object. The Magic field lets GetCardId tell which
        /// kind of id was stored.
        /// </summary>
        private string SaveCardId(string pin, string cardId, string transId)
        {
            var json = new JsonObject();
            if(!string.IsNullOrEmpty(cardId))
            {
                json.Add("Magic", "PayLikeCardId");
                json.Add("CardId", cardId);
            }
            else if(!string.IsNullOrEmpty(transId))
            {
                json.Add("Magic", "PayLikeTransId");
                json.Add("TransId", transId);
            }

            AesManaged aes = new AesManaged();
            aes.Mode = CipherMode.CBC;
            aes.BlockSize = 128;
            aes.KeySize = 128;
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // Key is the 16-byte MD5 of the PIN's UTF-8 bytes, matching the 128-bit key size;
            // GetCardId repeats this exact key and IV setup, so only the same PIN yields readable
            // data.
            aes.Key = md5.ComputeHash(ASCIIEncoding.UTF8.GetBytes(pin));
            aes.IV = aes.Key;
            aes.Padding = PaddingMode.None;

            byte[] txt = ASCIIEncoding.UTF8.GetBytes(json.ToString());
            // With no padding mode the plain text is zero-filled up to a multiple of 16: a 37-byte
            // JSON gives blockCount 2, incompleteBlock 1 and arrSize 48, leaving 11 zero bytes
            // that GetCardId later strips.
            int blockCount = txt.Length / 16;
            int incompleteBlock = (txt.Length % 16) == 0 ? 0 : 1;
            int arrSize = (blockCount + incompleteBlock) * 16;

            byte[] raw = new byte[arrSize];
            byte[] enc = new byte[arrSize];
            txt.CopyTo(raw, 0);
            var enr = aes.CreateEncryptor();
            // One TransformBlock call over whole blocks encrypts everything; no final block is
            // needed because nothing is padded.
            enr.TransformBlock(raw, 0, raw.Length, enc, 0);
            return Convert.ToBase64String(enc);
        }

        /// <summary>
        /// Reverses SaveCardId. Returns false when decryption, JSON parsing or a field cast throws,
        /// as garbage text from a wrong PIN would; returns true with both outputs empty when the
        /// JSON lacks a known Magic. The Base64 decode runs before the try, so malformed cardData
        /// throws out of this method.
        /// </summary>
        private bool GetCardId(string pin, string cardData, out string cardId, out string transId)
        {
            byte[] raw = Convert.FromBase64String(cardData);
            AesManaged aes = new AesManaged();
            aes.Mode = CipherMode.CBC;
            aes.BlockSize = 128;
            aes.KeySize = 128;
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            aes.Key = md5.ComputeHash(ASCIIEncoding.UTF8.GetBytes(pin));
            aes.IV = aes.Key;
            aes.Padding = PaddingMode.None;

            byte[] txt = new byte[raw.Length];

            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
            cardId = "";
            transId = "";
            try
            {
                decryptor.TransformBlock(raw, 0, raw.Length, txt, 0);
                // Removing every NUL strips the zero fill SaveCardId added before the text can be
                // parsed.
                JsonValue cardJson = JsonValue.Parse(ASCIIEncoding.UTF8.GetString(txt).Replace("\0", ""));
                if (cardJson.ContainsKey("Magic"))
                {
                    if ((string)cardJson["Magic"] == "PayLikeCardId")
                        cardId = (string)cardJson["CardId"];
                    else if ((string)cardJson["Magic"] == "PayLikeTransId")
                        transId = (string)cardJson["TransId"];
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Static, so the keys apply to every instance and every later request.
        /// </summary>
        public static void SetKeys(string apiKey, string publicKey)
        {
            _apiKey = apiKey;
            _publicKey = publicKey;
        }

        /// <summary>
        /// Async void, so callers cannot await it; the outcome arrives only through resCallback as
        /// Success, Error or Cancelled, and every call passes decimal.Zero as the amount.
        /// </summary>
        public async void PerformPayment(Equipment.Equipment eq, PaymentResultCallback resCallback)
        {
            _eq = eq;

            // orderId is a fresh GUID plus the equipment MAC; transId starts as another fresh
            // GUID, which early cancel or error callbacks in the new-card path report.
            string orderId = Guid.NewGuid().ToString() + "-" + _eq.RealMAC.ToString();
            string transId = Guid.NewGuid().ToString();
            string cardEnding = "";
            string cardIssuerBin = "";
            string cardData = "";
            bool testTransaction = false;

            // Saved data is read only when CardEnding is stored; CardData and CardIssuerBin are
            // each read only if present.
            if (Preferences.ContainsKey(Settings.CardEnding))
            {
                cardEnding = Preferences.Get(Settings.CardEnding, "");
                if (Preferences.ContainsKey(Settings.CardData))
                {
                    cardData = Preferences.Get(Settings.CardData, "");
                }
                if (Preferences.ContainsKey(Settings.CardIssuerBin))
                {
                    cardIssuerBin = Preferences.Get(Settings.CardIssuerBin, "");
                }
            }

            bool success = false;


            // A missing ending or issuer BIN sends the flow to new card entry, even when CardData
            // is stored.
            if(string.IsNullOrEmpty(cardEnding) || string.IsNullOrEmpty(cardIssuerBin))
            {
                // The popup takes the public key from the equipment, so it is copied there before
                // the popup is built.
                _eq.PayLikePublicKey = _publicKey;
                PayLikePopup cardDialog = new PayLikePopup(_eq, orderId);
                if (!await cardDialog.ShowModal(_app))
                {
                    BackendService.LogEvent(SystemEvent.Debug(SystemEvent.PayLikeEvent, "PayLike PerformPayment: Payment cancelled PayLikePopup", orderId, _eq.Id));
                    resCallback?.Invoke(PaymentResult.Cancelled, orderId, transId, decimal.Zero, "");
                    return;
                }

                string cardId = "";
                PayLikeResponse resp = cardDialog.PayLikeResponse;
                try
                {
                    if (resp.Success)
                    {
                        transId = resp.TransId;

                        // The popup result is only an authorisation; the amount is captured here
                        // at the equipment's price.
                        resp = await CapturePayment(transId, _eq.Price);
                        if (resp.Success)
                        {
                            success = true;
                            testTransaction = resp.TestTransaction;
                        }
                        else resCallback?.Invoke(PaymentResult.Error, orderId, transId, decimal.Zero, "");

                        // Details are fetched whenever SaveCard is ticked and authorisation
                        // succeeded, even if capture failed; the save below additionally requires
                        // success.
                        if (cardDialog.SaveCard)
                        {
                            resp = await GetTransactionDetails(transId);
                            if (resp.Success)
                            {
                                cardId = resp.CardId;
                                cardEnding = resp.CardEnding;
                                cardIssuerBin = resp.CardStart;
                            }
                        }
                    }
                    else resCallback?.Invoke(PaymentResult.Error, orderId, transId, decimal.Zero, "");
                }
                catch (Exception)
                {
                    resCallback?.Invoke(PaymentResult.Error, orderId, transId, decimal.Zero, "");
                    return;
                }

                // Saving needs a captured, non-test payment, a card ending and some id; transId
                // was set from the authorised response, so a missing cardId falls back to storing
                // transId.
                if (success && cardDialog.SaveCard && !testTransaction && !string.IsNullOrEmpty(cardEnding) && (!string.IsNullOrEmpty(cardId) || !string.IsNullOrEmpty(transId)))
                {
                    PINEntry pinEntry = new PINEntry();
                    pinEntry.Message = lang.Native("CreatePINCode");
                    // Substring needs at least four characters in cardEnding; a shorter value
                    // throws ArgumentOutOfRangeException.
                    pinEntry.CardEnding = "**** **** **** " + cardEnding.Substring(cardEnding.Length - 4);
                    if (await pinEntry.ShowModal(_app))
                    {
                        // Waits 300 ms before the same PINEntry is shown again for the repeat
                        // prompt.
                        await Task.Delay(300);
                        string pin1 = pinEntry.PIN;
                        pinEntry.Message = lang.Native("RepeatPINCode");
                        if (await pinEntry.ShowModal(_app))
                        {
                            string pin2 = pinEntry.PIN;
                            // Mismatching PINs only skip saving; the already captured payment
                            // still reports Success below.
                            if (pin1 != pin2)
                            {
                                XFToast.LongMessage(lang.Native("PinCodeErrorCardNotSaved"));
                            }
                            else
                            {
                                Preferences.Set(Settings.CardEnding, cardEnding);
                                Preferences.Set(Settings.CardIssuerBin, cardIssuerBin);
                                // All three preferences are written together; the saved-card
                                // branch runs only when CardEnding and CardIssuerBin are both
                                // present.
                                Preferences.Set(Settings.CardData, SaveCardId(pin1, cardId, transId));
                            }
                        }
                    }
                }
            }
            else
            {
                string cardId = "";
                // Cleared so a cancel before decryption reports an empty transaction id.
                transId = "";
                PINEntry pinEntry = new PINEntry(_eq, orderId);
                pinEntry.CardEnding = "**** **** **** " + cardEnding.Substring(cardEnding.Length - 4);
                // Three PIN attempts: i is the number of retries left after the current one,
                // taking the values 2, 1, then 0.
                for (int i = 2; i >= 0; i--)
                {
                    // Cancelling any PIN prompt ends the payment as Cancelled and leaves the saved
                    // card in place.
                    if (!await pinEntry.ShowModal(_app))
                    {
                        BackendService.LogEvent(SystemEvent.Debug(SystemEvent.PayLikeEvent, "PayLike PerformPayment: Payment cancelled pin entry", orderId, _eq.Id));
                        resCallback?.Invoke(PaymentResult.Cancelled, orderId, transId, decimal.Zero, "");
                        return;
                    }
                    await Task.Delay(300);
                    // && binds tighter than ||, so the loop ends on a PIN that decrypts to an id,
                    // or unconditionally on the third attempt (i == 0) with whatever GetCardId
                    // produced.
                    if (GetCardId(pinEntry.PIN, cardData, out cardId, out transId) && 
                        (!string.IsNullOrEmpty(cardId) || !string.IsNullOrEmpty(transId)) || i <= 0)
                        break;
                    BackendService.LogEvent(SystemEvent.Debug(SystemEvent.PayLikeEvent, "PayLike PerformPayment: Wrong pin code", orderId, _eq.Id));
                    string errMsgFmt = lang.Native("WrongPinCodeTryAgain");
                    // The format receives the retries left, so the first wrong PIN shows 2 and the
                    // second shows 1.
                    string errMsg = String.Format(errMsgFmt, i);
                    var warningMsg = new InputAlertDialogBase(lang.Native("Error"), errMsg);
                    warningMsg.ShowPopup();
                }
                // Empty ids here mean three failed PINs or stored data with no known Magic; that
                // case clears the saved card and cancels.
                if (!string.IsNullOrEmpty(cardId) || !string.IsNullOrEmpty(transId))
                {
                    ConfirmPay cp = new ConfirmPay(_eq, orderId);
                    cp.CardEnding = "**** **** **** " + cardEnding.Substring(cardEnding.Length - 4);
                    if (!await cp.ShowModal(_app))
                    {
                        BackendService.LogEvent(SystemEvent.Debug(SystemEvent.PayLikeEvent, "PayLike PerformPayment: Payment cancelled confirm pay", orderId, _eq.Id));
                        resCallback?.Invoke(PaymentResult.Cancelled, orderId, transId, decimal.Zero, "");
                        return;
                    }
                    try
                    {
                        PayLikeResponse resp;
                        // A stored card id takes priority; otherwise the earlier transaction id is
                        // charged again.
                        if (!string.IsNullOrEmpty(cardId))
                            resp = await TryToPayExistCard(cardId, _eq.Price, _eq.Currency, orderId);
                        else
                            resp = await TryToPayFromPrevTrans(transId, _eq.Price, _eq.Currency, orderId);
                        if (resp.Success)
                        {
                            success = true;
                            transId = resp.TransId;
                        }
                        else resCallback?.Invoke(PaymentResult.Error, orderId, transId, decimal.Zero, "");
                    }
                    catch (Exception)
                    {
                        // WebExceptions are handled inside the TryToPay methods, so this catch
                        // sees other exceptions; it drops the saved card so the next payment asks
                        // for a new one.
                        Preferences.Remove(Settings.CardEnding);
                        Preferences.Remove(Settings.CardData);
                        Preferences.Remove(Settings.CardIssuerBin);
                        resCallback?.Invoke(PaymentResult.Error, orderId, transId, decimal.Zero, "");
                        return;
                    }
                }
                else
                {
                    Preferences.Remove(Settings.CardEnding);
                    Preferences.Remove(Settings.CardData);
                    Preferences.Remove(Settings.CardIssuerBin);
                    BackendService.LogEvent(SystemEvent.Debug(SystemEvent.PayLikeEvent, "PayLike PerformPayment: Payment cancelled no valid card data", orderId, _eq.Id));
                    resCallback?.Invoke(PaymentResult.Cancelled, orderId, transId, decimal.Zero, "");
                }
            }

            // Only the branches that set success reach here; the details JSON carries the payment
            // type, issuer BIN and card ending.
            if (success)
            {
                JsonObject paymentDetails = new JsonObject();
                paymentDetails.Add("PaymentType", (int)PaymentType.CreditCard);
                paymentDetails.Add("IssuerBin", cardIssuerBin);
                paymentDetails.Add("PanNo", cardEnding);
                resCallback?.Invoke(PaymentResult.Success, orderId, transId, decimal.Zero, paymentDetails.ToString());
             }
        }

        public void RequestPaymentInstall() {}

        /// <summary>
        /// Needed before any saved-card payment, whose transaction URL embeds this id.
        /// </summary>
        public void SetMerchant(string merchantId)
        {
            _merchantId = merchantId;
        }
    }
}
