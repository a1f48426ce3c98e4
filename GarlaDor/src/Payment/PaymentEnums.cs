using System;
using GarlaDor.Equipment;

namespace GarlaDor.Payment
{
    /// <summary>
    /// Payment contract; PerformPayment reports its outcome through the callback instead of a
    /// return value.
    /// </summary>
    public interface PaymentManager
    {
        /// <summary>
        /// The result arrives via resCallback rather than as a return value.
        /// </summary>
        void PerformPayment(Equipment.Equipment eq, PaymentResultCallback resCallback);
        void RequestPaymentInstall();
        bool IsPaymentPossible();
        void SetMerchant(string merchantId);
        void ClearPayment();
    }

    /// <summary>
    /// Values start at 1 and are explicit; they are numbered codes, so existing numbers must not be
    /// reassigned.
    /// </summary>
    public enum PaymentType
    {
        //	1	Cash as part of the order - (Normal cash payment) - OrderTransaction
        Cash = 1,
        //	2	payment type credit card - OrderTransaction
        CreditCard = 2,
        //	3	payment type costumer account card - OrderTransaction	
        AccountCard = 3,
        //	4	payment type costumer account number - OrderTransaction
        AccountNumber = 4,
        //	5	Both cash and credit card - OrderTransaction
        MixedCashAndCreditcard = 5,
        //	6	Refund to the costumer card - CardTransaction
        CashCard = 6,
        //	7	tourist gives money at the office (for prepaid tourist cards) – CashTransaction
        TourCard = 7,
        //	8	not used
        PeriodCard = 8,
        //	9 Order was paid with SMS by Cell Service (equipment call payment site) - OrderTransaction
        SMSPayment = 9,
        //	10 Dummy payment - equipment will not give money in role of order function off (used by test agent) (not impl in ServerCore)...
        DummyPayment = 10,
        //	11	payment by the operator/customer service (prepaid etc paid by sales etc) - OrderTransaction
        ServicePayment = 11,
        //	12	extracted activities from portal (exported by conductor)	
        ExtractActivityFromPortal = 12,
        //	13	reserved enum	
        Reserved1 = 13,
        //	14	barcode frontend order - fixed form etc	
        BarCode = 14,
        //	15	two step credit card authorization start	
        CreditCardTwoStepStart = 15,
        //	16	two step credit card authorization capture	
        CreditCardTwoStepCapture = 16,
        //	17	booking payment (Also used for opening book slots starting 14/2 - 2013)	
        Booking = 17,
        //	18	MobilePay payment (opening payment...)	
        MobilePay = 18,
        // 19 voucherCode payment
        VoucherCode = 19,
        //	20	Both mobilePay and cash	SalesType=98
        MixedMobilePayAndCash = 20,
        // 21 coupon
        CouponCode = 21,
        // 22 payment por access code
        AccessCode = 22,
        //	23	Cash via Portal (also used for payment via Portal/backoffice)	SalesType=98 
        CashCode = 23,
        //	24	PayPal payment
        PayPal = 24,
    }

    public enum PaymentProvider
    {
        Undefined,
        MobilePay,
        PayPal,
        Credit,
        CreditCard
    }

    /// <summary>
    /// Success, Error or Cancelled, as passed to PaymentResultCallback.
    /// </summary>
    public enum PaymentResult
    {
        Success,
        Error,
        Cancelled
    }

    /// <summary>
    /// Every argument after result has a default, so callers may report only the outcome; e.g. an
    /// error can pass just result and msg.
    /// </summary>
    public delegate void PaymentResultCallback (PaymentResult result, string orderId = "", string transId = "", decimal fee = 0, String msg = "");
}
