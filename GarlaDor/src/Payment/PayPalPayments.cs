/*
 * Runs a PayPal checkout for one equipment item and reports the outcome through a callback.
 * PerformPayment gets a bearer token from BackendService, creates an order with CreateOrder, shows
 * a popup for the buyer's approval, reads the order status with GetDetails and then calls
 * CapturePayment. Each step needs the token and the order id from the steps before it. The request
 * helpers return an empty string on a WebException or when the field they expect is missing, and
 * PerformPayment treats that as a failure.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Json;
using System.Threading.Tasks;
using GarlaDor;
using GarlaDor.Equipment;

namespace GarlaDor.Payment
{
    /// <summary>
    /// Implements PaymentManager on top of PayPal's REST endpoints, all built from BaseURL.
    /// </summary>
    class PayPalPayments : PaymentManager
    {
        /// <summary>
        /// The application the approval popup is shown modally over.
        /// </summary>
        private Xamarin.Forms.Application _app;
        private string _merchantId = "";
        /// <summary>
        /// Sent as the order's return_url and also handed to PayPalPopup, so the popup and the
        /// order use the same redirect targets.
        /// </summary>
        private static readonly string ApproveURL = "https://pay.example/paypalcallback.php?action=approved";
        private static readonly string CancelURL = "https://pay.example/paypalcallback.php?action=cancelled";
        /// <summary>
        /// Read once when the type is initialised, so changing GARLADOR_PAYPAL later has no effect.
        /// When the variable is unset, every request and the checkout page use PayPal's production
        /// host.
        /// </summary>
        private static readonly string BaseURL = Environment.GetEnvironmentVariable("GARLADOR_PAYPAL") ?? "https://www.paypal.com";


        public PayPalPayments(Xamarin.Forms.Application app)
        {
            _app = app;
        }

        public void ClearPayment()
        {
        }

        public bool IsPaymentPossible()
        {
            // PayPal is reported as available unconditionally.
            return true;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it and never see exceptions through a
        /// task. The callback is the only way the result comes back, and each path invokes it once
        /// before returning.
        /// </summary>
        public async void PerformPayment(Equipment.Equipment eq, PaymentResultCallback resCallback)
        {
            // A fresh GUID is made for each attempt and passed to the callback whatever the
            // outcome.
            string transactionNo = Guid.NewGuid().ToString();
            // A null or empty token skips every step and ends in the Error callback at the bottom.
            string authToken = await BackendService.GetPayPalAuthToken(eq);
            if (!string.IsNullOrEmpty(authToken))
            {
                string orderId = await CreateOrder(authToken, eq);
                if (!string.IsNullOrEmpty(orderId))
                {
                    // For example, order id "ABC123" gives BaseURL + "/checkoutnow?token=ABC123",
                    // the page where the buyer approves the order.
                    PayPalPopup payPalPopup = new PayPalPopup(BaseURL + "/checkoutnow?token=" + orderId, ApproveURL, CancelURL);
                    // When the popup reports false, the result is Cancelled rather than Error. The
                    // order id is included, and the return prevents the Error callback below from
                    // also firing.
                    if (!await payPalPopup.ShowModal(_app))
                    {
                        resCallback?.Invoke(PaymentResult.Cancelled, orderId, transactionNo, 0M, "");
                        return;
                    }
                    // The comparison is an exact, case-sensitive match on "APPROVED". Any other
                    // status, including "" from a failed request, falls through to Error without
                    // capturing.
                    string status = await GetDetails(authToken, orderId, eq);
                    if (status == "APPROVED")
                    {
                        // Money is captured only after approval, and only a "COMPLETED" capture
                        // counts as success.
                        string resStatus = await CapturePayment(authToken, orderId, eq);
                        if (resStatus == "COMPLETED")
                        {
                            // Serialised as {"PaymentType":n,"Provider":"PayPal","Version":1},
                            // where n is the integer value of PaymentType.PayPal.
                            JsonObject additionalData = new JsonObject();
                            additionalData.Add("PaymentType", (int)PaymentType.PayPal);
                            additionalData.Add("Provider", "PayPal");
                            additionalData.Add("Version", 1);
                            resCallback?.Invoke(PaymentResult.Success, orderId, transactionNo, 0M, additionalData.ToString());
                            return;
                        }
                    }
                }
            }
            // Every failure path ends here. The order id is sent as "" even when an order was
            // created.
            resCallback?.Invoke(PaymentResult.Error, "", transactionNo, 0M, "");
        }

        public void RequestPaymentInstall()
        {
        }

        public void SetMerchant(string merchantId)
        {
            _merchantId = merchantId;
        }


        /// <summary>
        /// Parses data and returns the href of the first of the first four "links" entries whose
        /// rel equals link. Returns "" when there is no "links" key or no entry matches.
        /// </summary>
        private string GetLinks(string data, string link)
        {
            JsonValue node = JsonValue.Parse(data);
            if (node.ContainsKey("links"))
            {
                for (int i = 0; i < 4; i++)
                {
                    if ((string)node["links"][i]["rel"] == link)
                    {
                        return (string)node["links"][i]["href"];
                    }
                }
            }

            return "";
        }


        /// <summary>
        /// Requests a client-credentials token using HTTP Basic auth. The credentials are base64 of
        /// "client_id:secret" encoded as ISO-8859-1, so id "a" and secret "b" give "a:b", which
        /// becomes "Basic YTpi".
        /// </summary>
        private async Task<string> GetAuthToken(string client_id, string secret, Equipment.Equipment eq)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(string.Format("{0}/v1/oauth2/token", BaseURL)));
            webRequest.ContentType = "application/json";
            webRequest.Method = "POST";
            webRequest.Timeout = 15000;
            webRequest.KeepAlive = false;
            // headers
            string auth = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(client_id + ":" + secret));
            webRequest.Headers.Add("Authorization", "Basic " + auth);
            string data = "grant_type=client_credentials";
            try
            {
                // The body must be written and the stream closed before GetResponseAsync, because
                // HttpWebRequest sends the request only when the response is requested.
                using (var streamWriter = new StreamWriter(webRequest.GetRequestStream()))
                {
                    streamWriter.Write(data);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                using (WebResponse response = await webRequest.GetResponseAsync())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string responseData = reader.ReadToEnd();

                        JsonValue node = JsonValue.Parse(responseData);
                        // When a token is present, only a fixed phrase is logged, so the token
                        // never reaches the event log. Otherwise the whole response is logged for
                        // diagnosis.
                        string logText = node.ContainsKey("access_token") ? "access_token received" : node.ToString();
                        BackendService.LogEvent(SystemEvent.Debug(SystemEvent.PayPalEvent, "GetAuthToken: " + logText, "", eq.Id));
                        if (node.ContainsKey("access_token"))
                        {
                            string token = (string)node["access_token"];
                            int expires_in = (int)node["expires_in"];
                            return token;
                        }
                    }
                }
            }
            catch (WebException e)
            {
                // Network failures are logged and swallowed, so the caller sees only the ""
                // returned below.
                BackendService.LogEvent(SystemEvent.Debug(SystemEvent.ExceptionEvent, "PayPal: GetAuthToken" + e.Message, "", eq.Id));
                Console.WriteLine(".....no connection..." + e.ToString());
            }

            return "";
        }

        /// <summary>
        /// Creates a capture-intent order for eq's price and currency and returns PayPal's order
        /// id, or "" on failure.
        /// </summary>
        private async Task<string> CreateOrder(string authToken, Equipment.Equipment eq)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(string.Format("{0}/v2/checkout/orders", BaseURL)));
            webRequest.ContentType = "application/json";
            webRequest.Method = "POST";
            webRequest.Timeout = 15000;
            webRequest.KeepAlive = false;
            // headers
            webRequest.Headers.Add("Authorization", "Bearer " + authToken);

            JsonObject json = new JsonObject();
            JsonObject amount = new JsonObject();
            JsonObject item = new JsonObject();
            JsonArray purchase = new JsonArray();
            JsonObject appctx = new JsonObject();

            // Builds
            // {"intent":"CAPTURE","purchase_units":[{"amount":{"currency_code":C,"value":P}}],"application_context":{...}}
            // with one purchase unit.
            amount.Add("currency_code", eq.Currency);
            amount.Add("value", eq.Price.ToString());
            item.Add("amount", amount);
            purchase.Add(item);
            // Asks PayPal to show an immediate-pay action and to collect no shipping address,
            // since equipment payments need none.
            appctx.Add("user_action", "PAY_NOW");
            appctx.Add("shipping_preference", "NO_SHIPPING");
            appctx.Add("return_url", ApproveURL);
            appctx.Add("cancel_url", CancelURL);
            json.Add("intent", "CAPTURE");
            json.Add("purchase_units", purchase);
            json.Add("application_context", appctx);
            try
            {
                using (var streamWriter = new StreamWriter(webRequest.GetRequestStream()))
                {

                    streamWriter.Write(json.ToString());
                    streamWriter.Flush();
                    streamWriter.Close();
                }
                using (WebResponse response = await webRequest.GetResponseAsync())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string responseData = reader.ReadToEnd();
                        JsonValue node = JsonValue.Parse(responseData);
                        BackendService.LogEvent(SystemEvent.Debug(SystemEvent.PayPalEvent, "CreateOrder: " + node.ToString(), "", eq.Id));
                        // A response without "id" is treated as a failed order.
                        if (node.ContainsKey("id"))
                        {
                            return (string)node["id"];
                        }
                    }
                }
            }
            catch (WebException e)
            {
                BackendService.LogEvent(SystemEvent.Debug(SystemEvent.ExceptionEvent, "PayPal: CreateOrder" + e.Message, "", 0));
                Console.WriteLine(".....no connection..." + e.ToString());
            }
            return "";
        }

        /// <summary>
        /// Fetches the order by id and returns its "status" field, which PerformPayment must see as
        /// "APPROVED" before capturing.
        /// </summary>
        private async Task<string> GetDetails(string authToken, string orderId, Equipment.Equipment eq)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(string.Format(BaseURL + "/v2/checkout/orders/{0}", orderId)));
            webRequest.ContentType = "application/json";
            webRequest.Method = "GET";
            webRequest.Timeout = 15000;
            webRequest.KeepAlive = false;
            // headers
            webRequest.Headers.Add("Authorization", "Bearer " + authToken);
            try
            {
                using (WebResponse response = await webRequest.GetResponseAsync())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string responseData = reader.ReadToEnd();
                        JsonValue node = JsonValue.Parse(responseData);
                        BackendService.LogEvent(SystemEvent.Debug(SystemEvent.PayPalEvent, "GetDetails: " + node.ToString(), "", eq.Id));
                        if (node.ContainsKey("status"))
                        {
                            return (string)node["status"];
                        }
                    }
                }
            }
            catch (WebException e)
            {
                BackendService.LogEvent(SystemEvent.Debug(SystemEvent.ExceptionEvent, "PayPal: GetDetails" + e.Message, "", 0));
                Console.WriteLine(".....no connection..." + e.ToString());
            }
            return "";
        }

        /// <summary>
        /// Captures the approved order with a bodyless POST and returns the resulting status, where
        /// "COMPLETED" means the money was taken.
        /// </summary>
        private async Task<string> CapturePayment(string authToken, string orderId, Equipment.Equipment eq)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(string.Format(BaseURL + "/v2/checkout/orders/{0}/capture", orderId)));
            webRequest.ContentType = "application/json";
            webRequest.Method = "POST";
            webRequest.Timeout = 15000;
            webRequest.KeepAlive = false;
            // headers
            webRequest.Headers.Add("Authorization", "Bearer " + authToken);

            try
            {
                using (WebResponse response = await webRequest.GetResponseAsync())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string responseData = reader.ReadToEnd();
                        JsonValue node = JsonValue.Parse(responseData);
                        BackendService.LogEvent(SystemEvent.Debug(SystemEvent.PayPalEvent, "CapturePayment: " + node.ToString(), "", eq.Id));
                        // A missing status returns "", which PerformPayment reports as Error.
                        if (node.ContainsKey("status"))
                        {
                            return (string)node["status"];
                        }
                    }
                }
            }
            catch (WebException e)
            {
                BackendService.LogEvent(SystemEvent.Debug(SystemEvent.ExceptionEvent, "PayPal: CreateOrder" + e.Message, "", 0));
                Console.WriteLine(".....no connection..." + e.ToString());
            }
            return "";
        }
    }
}
