using System;
using GarlaDor.Equipment;

namespace GarlaDor.Payment
{
    /// <summary>
    /// Pays from the user's stored credit on the backend. A negative price pays the amount back
    /// (the refund after a failed start passes no callback).
    /// </summary>
    public class CreditPaymentManager : PaymentManager
    {
        private string _merchantId = "";

        public async void PerformPayment(Equipment.Equipment eq, PaymentResultCallback resCallback)
        {
            string orderId = Guid.NewGuid().ToString() + "-" + eq.RealMAC.ToString();
            string transId = Guid.NewGuid().ToString();

            if (await BackendService.PerformCreditPayment(eq, orderId, transId))
            {
                resCallback?.Invoke(PaymentResult.Success, orderId, transId, decimal.Zero, "");
            }
            else
            {
                resCallback?.Invoke(PaymentResult.Error, orderId, transId, decimal.Zero, "Credit payment refused");
            }
        }

        public void RequestPaymentInstall() {}

        public bool IsPaymentPossible()
        {
            return true;
        }

        public void SetMerchant(string merchantId)
        {
            _merchantId = merchantId;
        }

        public void ClearPayment()
        {
        }
    }
}
