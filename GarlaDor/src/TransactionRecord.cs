/*
 * Holds one payment transaction's fields as settable properties with no validation or behavior of
 * its own.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace GarlaDor
{
    public class TransactionRecord
    {
        public string TransactionId { get; set; }
        /// <summary>
        /// The date and time are kept as plain text, so no format is checked here.
        /// </summary>
        public string TDateTime { get; set; }
        public string EquipmentName { get; set; }
        public decimal Amount { get; set; }
        public string Currency { get; set; }
        public string PaymentId { get; set; }

    }
}
