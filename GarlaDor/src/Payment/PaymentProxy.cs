/*
 * Keeps one static registry that maps each payment provider to the manager handling it, and
 * forwards payment requests to that manager. Registering a provider again replaces its earlier
 * manager, and GetManager returns null for a provider never registered.
 */
using System.Collections.Generic;
using GarlaDor.Equipment;
using GarlaDor.BLE;

namespace GarlaDor.Payment
{
    // PRoxy to work with payment system
    public class PaymentProxy
    {

        static Dictionary<PaymentProvider, PaymentManager> _pManager = new Dictionary<PaymentProvider, PaymentManager>();

        public static void AddPaymentManager(PaymentProvider prov, PaymentManager mngr)
        {
            if (_pManager.ContainsKey(prov))
            {
                _pManager.Remove(prov);
            }
            _pManager.Add(prov, mngr);
        }

        public static PaymentManager GetManager(PaymentProvider prov)
        {
            if (!_pManager.ContainsKey(prov))
            {
                return null;
            }
            return _pManager[prov];
        }

        /// <summary>
        /// The dictionary is indexed directly, so a manager must already be registered for the
        /// provider, or a KeyNotFoundException is thrown.
        /// </summary>
        public static void PerformPayment( PaymentProvider provider, Equipment.Equipment eq, PaymentResultCallback resCallback )
        {
            _pManager[provider].PerformPayment(eq, resCallback);
        }

    }

}
