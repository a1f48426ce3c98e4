using System;

namespace GarlaDor.BLE
{
    /// <summary>
    /// A 6-byte Bluetooth device address, held most significant byte first (the order it is written
    /// in, e.g. "A00000000001"). ToString gives the 12 upper-case hex digits the backend's EQPADDRESS
    /// header uses; ToBytes gives the same order.
    /// </summary>
    public class BLEAddress
    {
        private readonly byte[] _addr = new byte[6];

        public BLEAddress()
        {
        }

        public BLEAddress(string hex)
        {
            for (int i = 0; i < _addr.Length; i++)
                _addr[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
        }

        public BLEAddress(byte[] addr)
        {
            Array.Copy(addr, _addr, _addr.Length);
        }

        public byte[] ToBytes()
        {
            return (byte[])_addr.Clone();
        }

        public override string ToString()
        {
            return BitConverter.ToString(_addr).Replace("-", "");
        }

        public override bool Equals(object obj)
        {
            return obj is BLEAddress other && ToString() == other.ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
