// Stand-in for the Java side of the ZenbeNix AppSwitch SDK (package dk.zenbenix.sdk), reached from the
// Org binding through the stand-in JNI runtime: the ZenbeNix singleton (init with merchant and
// country, installed check, download and payment intents, handleResult calling the ResultCallback), the
// Country enum and the model classes. The wallet app the intents go to is WalletApp.cs.
using System;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Zenbenix.StandIn
{
    [Register("dk/zenbenix/sdk/Country")]
    public sealed class Country
    {
        public static readonly Country DENMARK = new Country("DENMARK");

        public readonly string Name;

        Country(string name) { Name = name; }
    }

    [Register("dk/zenbenix/sdk/ZenbeNix")]
    public sealed class ZenbeNix
    {
        const string Callback = "dk/zenbenix/sdk/ResultCallback";
        static readonly ZenbeNix instance = new ZenbeNix();
        string merchantId;
        Country country;

        [Register("getInstance", "()Ldk/zenbenix/sdk/ZenbeNix;", "")]
        public static ZenbeNix getInstance() => instance;

        [Register("init", "(Ljava/lang/String;Ldk/zenbenix/sdk/Country;)V", "")]
        public void init(string merchantId, Country country)
        {
            this.merchantId = merchantId;
            this.country = country;
        }

        [Register("isZenbeNixInstalled", "(Landroid/content/Context;)Z", "")]
        public bool isZenbeNixInstalled(Context context) => WalletApp.Installed;

        [Register("createDownloadZenbeNixIntent", "(Landroid/content/Context;)Landroid/content/Intent;", "")]
        public Intent createDownloadZenbeNixIntent(Context context) =>
            new Intent("android.intent.action.VIEW").PutExtra("uri", "market://details?id=" + WalletApp.PackageName);

        [Register("createPaymentIntent", "(Ldk/zenbenix/sdk/model/Payment;)Landroid/content/Intent;", "")]
        public Intent createPaymentIntent(Payment payment)
        {
            if (merchantId == null)
                throw new InvalidOperationException("ZenbeNix.init was not called");
            return new Intent(WalletApp.PaymentAction)
                .PutExtra(WalletApp.ExtraMerchantId, merchantId)
                .PutExtra(WalletApp.ExtraCountry, country.Name)
                .PutExtra(WalletApp.ExtraOrderId, payment.getOrderId())
                .PutExtra(WalletApp.ExtraAmount, payment.getProductPrice().ToString());
        }

        /// <summary>The wallet's activity result: Ok with a transaction id is a success, WalletApp.ResultError a failure, anything else a cancel.</summary>
        [Register("handleResult", "(ILandroid/content/Intent;Ldk/zenbenix/sdk/ResultCallback;)V", "")]
        public void handleResult(int resultCode, Intent data, object callback)
        {
            var orderId = data?.GetStringExtra(WalletApp.ExtraOrderId);
            var transactionId = data?.GetStringExtra(WalletApp.ExtraTransactionId);
            if (resultCode == (int)Result.Ok && transactionId != null)
                JNIEnv.CallJava(callback, Callback, "onSuccess", "(Ldk/zenbenix/sdk/model/SuccessResult;)V", new SuccessResult(orderId, transactionId));
            else if (resultCode == WalletApp.ResultError)
                JNIEnv.CallJava(callback, Callback, "onFailure", "(Ldk/zenbenix/sdk/model/FailureResult;)V",
                    new FailureResult(orderId, int.Parse(data?.GetStringExtra(WalletApp.ExtraErrorCode) ?? "0"), data?.GetStringExtra(WalletApp.ExtraErrorMessage)));
            else
                JNIEnv.CallJava(callback, Callback, "onCancel", "(Ljava/lang/String;)V", orderId);
        }
    }

    [Register("dk/zenbenix/sdk/model/Payment")]
    public sealed class Payment
    {
        Java.Math.BigDecimal productPrice;
        string orderId;

        [Register("<init>", "()V", "")]
        public Payment() { }

        [Register("getProductPrice", "()Ljava/math/BigDecimal;", "")]
        public Java.Math.BigDecimal getProductPrice() => productPrice;

        [Register("setProductPrice", "(Ljava/math/BigDecimal;)V", "")]
        public void setProductPrice(Java.Math.BigDecimal value) => productPrice = value;

        [Register("getOrderId", "()Ljava/lang/String;", "")]
        public string getOrderId() => orderId;

        [Register("setOrderId", "(Ljava/lang/String;)V", "")]
        public void setOrderId(string value) => orderId = value;
    }

    [Register("dk/zenbenix/sdk/model/SuccessResult")]
    public sealed class SuccessResult
    {
        readonly string orderId, transactionId;

        public SuccessResult(string orderId, string transactionId)
        {
            this.orderId = orderId;
            this.transactionId = transactionId;
        }

        [Register("getOrderId", "()Ljava/lang/String;", "")]
        public string getOrderId() => orderId;

        [Register("getTransactionId", "()Ljava/lang/String;", "")]
        public string getTransactionId() => transactionId;
    }

    [Register("dk/zenbenix/sdk/model/FailureResult")]
    public sealed class FailureResult
    {
        readonly string orderId, errorMessage;
        readonly int errorCode;

        public FailureResult(string orderId, int errorCode, string errorMessage)
        {
            this.orderId = orderId;
            this.errorCode = errorCode;
            this.errorMessage = errorMessage;
        }

        [Register("getOrderId", "()Ljava/lang/String;", "")]
        public string getOrderId() => orderId;

        [Register("getErrorCode", "()I", "")]
        public int getErrorCode() => errorCode;

        [Register("getErrorMessage", "()Ljava/lang/String;", "")]
        public string getErrorMessage() => errorMessage;
    }
}
