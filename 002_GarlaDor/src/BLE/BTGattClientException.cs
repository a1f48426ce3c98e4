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

    internal class BTGattClientTranactionException : BTGattClientException
    {
        public BTGattClientTranactionException(string ex)
            : base(ex)
        {
        }
    }
}
