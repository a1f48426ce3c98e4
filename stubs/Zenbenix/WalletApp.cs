// Stand-in for the ZenbeNix wallet app on the phone (a billing stand-in). It is not installed, and it
// cancels every payment, unless a test's own call sets it: WalletApp.Installed = true and
// WalletApp.Answer = WalletAnswer.Approve / WalletAnswer.Fail (answering ErrorCode, ErrorMessage). A payment
// intent an activity starts for a result is answered on the UI thread through the activity's
// OnActivityResult, as Android does when the wallet's screen finishes.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Zenbenix.StandIn
{
    public enum WalletAnswer { Cancel, Approve, Fail }

    public static class WalletApp
    {
        public static readonly string PackageName = "dk.zenbenix.wallet";
        public static readonly string PaymentAction = "dk.zenbenix.wallet.PAY";
        public static readonly string ExtraMerchantId = "merchantId", ExtraCountry = "country", ExtraOrderId = "orderId",
            ExtraAmount = "amount", ExtraTransactionId = "transactionId", ExtraErrorCode = "errorCode", ExtraErrorMessage = "errorMessage";
        /// <summary>The activity result code of a failed payment (Ok is success, Canceled a cancel).</summary>
        public const int ResultError = (int)Result.FirstUser;

        public static bool Installed { get; set; }
        public static WalletAnswer Answer { get; set; } = WalletAnswer.Cancel;
        public static int ErrorCode { get; } = 12;
        public static string ErrorMessage { get; } = "Payment rejected";

        /// <summary>The payment intents the wallet received, in order.</summary>
        public static readonly List<Intent> Requests = new List<Intent>();

        static WalletApp()
        {
            Activity.ActivityStarted += OnActivityStarted;
        }

        static void OnActivityStarted(Activity activity, Intent intent, int requestCode)
        {
            if (!Installed || intent.Action != PaymentAction)
                return;
            lock (Requests)
                Requests.Add(intent);
            var data = new Intent().PutExtra(ExtraOrderId, intent.GetStringExtra(ExtraOrderId));
            var result = Result.Canceled;
            if (Answer == WalletAnswer.Approve) {
                result = Result.Ok;
                data.PutExtra(ExtraTransactionId, Guid.NewGuid().ToString("N"));
            } else if (Answer == WalletAnswer.Fail) {
                result = (Result)ResultError;
                data.PutExtra(ExtraErrorCode, ErrorCode.ToString()).PutExtra(ExtraErrorMessage, ErrorMessage);
            }
            if (requestCode >= 0)
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => activity.DeliverActivityResult(requestCode, result, data));
        }
    }
}
