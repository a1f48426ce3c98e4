/*
 * Defines the exceptions the BLE client raises, with a transaction-specific subtype so callers can
 * catch either kind.
 */
using System;

namespace GarlaDor.BLE
{
    internal class BTGattClientException : Exception
    {
        public BTGattClientException(string message)
            : base(message)
        {

        }
    }

    internal class BTGattClientTransactionException : BTGattClientException
    {
        public BTGattClientTransactionException(string message)
            : base(message)
        {
        }
    }
}
