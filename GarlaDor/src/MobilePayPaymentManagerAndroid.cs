/*
 * Bridges the app's PaymentManager to the ZenbeNix SDK. PerformPayment builds a payment from the
 * equipment's price and MAC address, stores the equipment and result callback, and launches the
 * SDK's payment activity from the main activity. The SDK reports back through the IResultCallback
 * methods, which forward to the stored callback only while it is set; ClearPayment drops it. The
 * SDK starts with the sandbox merchant, and SetMerchant switches to a real merchant unless the
 * equipment is in demo mode.
 */
using Android.App;
using System.Json;
using GarlaDor.Payment;
using DK.Zenbenix.Sdk;
using System;
using Java.Math;
using GarlaDor.Equipment;

namespace GarlaDor
{
    public class MobilePayPaymentManagerAndroid : Java.Lang.Object, PaymentManager, DK.Zenbenix.Sdk.IResultCallback
    {
        private PaymentResultCallback _resCallback;
        /// <summary>
        /// The activity is static, so every instance uses the activity passed to the most recently
        /// constructed one.
        /// </summary>
        private static Activity _mainAct;
        private Equipment.Equipment _eq;

        public MobilePayPaymentManagerAndroid(Activity act)
        {
            _mainAct = act;
            ZenbeNix.Instance.Init(SandboxMerchantId, Country.Denmark); // Sanbox mode
         }
        public void SetMerchant(string merchantId)
        {
            // Demo-mode equipment keeps using the sandbox merchant instead of the given id.
            if(EquipmentManager.Inst.IsInDemoMode == true)
            {
                ZenbeNix.Instance.Init(SandboxMerchantId, Country.Denmark); // Sandbox mode
            }
            else
            {
                ZenbeNix.Instance.Init(merchantId, Country.Denmark);
            }
        }

        public static int MOBILEPAY_PAYMENT_REQUEST_CODE = 1337;
        public static string SandboxMerchantId = "APPDK0000000000";

        public bool IsPaymentPossible()
        {
            return ZenbeNix.Instance.IsZenbeNixInstalled(_mainAct.ApplicationContext);
        }

        public void RequestPaymentInstall()
        {
            if(!ZenbeNix.Instance.IsZenbeNixInstalled(_mainAct.ApplicationContext))
            {
                var intent = ZenbeNix.Instance.CreateDownloadZenbeNixIntent(_mainAct.ApplicationContext);
                _mainAct.StartActivity(intent);
            }
        }


        public void PerformPayment(Equipment.Equipment eq, PaymentResultCallback resCallback)
        {
            _eq = eq;

            var payment = new DK.Zenbenix.Sdk.Model.Payment();
            // The decimal price is handed on as text, so the BigDecimal carries it exactly.
            payment.ProductPrice = new BigDecimal(_eq.Price.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Joining a fresh GUID with the equipment's MAC makes each attempt's order id unique
            // while still naming the device.
            payment.OrderId = $"{Guid.NewGuid()}-{_eq.RealMAC.ToString()}";

            var paymentIntent = ZenbeNix.Instance.CreatePaymentIntent(payment);
            // The callback is stored only after the intent is built, so an exception from
            // CreatePaymentIntent leaves the previous callback in place.
            _resCallback = resCallback;

            _mainAct.StartActivityForResult(paymentIntent, MOBILEPAY_PAYMENT_REQUEST_CODE);
        }

        public void ClearPayment()
        {
            _resCallback = null;
        }



        public void OnCancel(string p0)
        {

            // Cancellation carries no order data, so empty ids and a zero amount are passed.
            if (_resCallback != null)
                _resCallback(PaymentResult.Cancelled, "", "", decimal.Zero, "");
        }

        public void OnFailure(DK.Zenbenix.Sdk.Model.FailureResult p0)
        {
            if (_resCallback != null)
            {
                _resCallback(PaymentResult.Error, p0.OrderId, "", decimal.Zero, $"MP Error Code: {p0.ErrorCode} ({p0.ErrorMessage})");
                // _eq is read here, so PerformPayment must have run before the SDK reports a
                // failure or success.
                BackendService.LogEvent(SystemEvent.Debug(SystemEvent.MobilePayEvent, $"MP Error Code: {p0.ErrorCode} ({p0.ErrorMessage})", p0.OrderId, _eq.Id));
            }

        }

        public void OnSuccess(DK.Zenbenix.Sdk.Model.SuccessResult p0)
        {
            JsonObject paymentDataJson = new JsonObject();
            // This JSON, passed as the callback's last argument, tells the receiver the provider
            // and data format version; the amount argument is passed as zero.
            paymentDataJson.Add("PaymentType", (int)PaymentType.MobilePay);
            paymentDataJson.Add("Provider", "MobilePay");
            paymentDataJson.Add("Version", 1);    // inicialni verze poslani


            if (_resCallback != null)
            {
                _resCallback(PaymentResult.Success, p0.OrderId, p0.TransactionId , decimal.Zero, paymentDataJson.ToString());
                BackendService.LogEvent(SystemEvent.Debug(SystemEvent.MobilePayEvent, $"OK. TID:{p0.TransactionId}", p0.OrderId, _eq.Id));
            }
        }
    }


}
