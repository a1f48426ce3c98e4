using System;

namespace GarlaDor.BLE
{
    internal class BTGattClientException : Exception
    {
        public BTGattClientException(string ex)
            : base(ex)
        {

        }
    }

    internal class BTGattClientTransactionException : BTGattClientException
    {
        public BTGattClientTransactionException(string ex)
            : base(ex)
        {
        }
    }
}
