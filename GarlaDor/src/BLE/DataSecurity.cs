using System;
using System.IO;

namespace GarlaDor.BLE
{
    /// <summary>
    /// The encoding of the BLE packets shared by the app and the equipment.
    /// Every advertisement (both ways) is XOR-ed with a 32-byte pad. A start packet that the phone
    /// advertises is [len u16][magic u32][MAC 6][command bytes][tag u64][CRC-16 u16]: the tag binds
    /// the bytes from the MAC on to the equipment's current rolling keys, so a packet made with keys
    /// the equipment has since rolled is refused; len counts every byte after itself.
    /// </summary>
    public static class DataSecurity
    {
        private static byte[] _pad;

        public static void Init()
        {
            if (_pad != null)
                return;
            var pad = new byte[32];
            uint x = 0x9A7B5C3D;
            for (int i = 0; i < pad.Length; i++)
            {
                x = x * 1103515245 + 12345;
                pad[i] = (byte)(x >> 16);
            }
            _pad = pad;
        }

        public static string GetAPIKey()
        {
            return Environment.GetEnvironmentVariable("GARLADOR_API_KEY") ?? "";
        }

        // XOR with the pad; applying it twice gives the data back
        public static void xor_encrypt_decrypt(byte[] data)
        {
            Init();
            for (int i = 0; i < data.Length; i++)
                data[i] ^= _pad[i % _pad.Length];
        }

        // Decodes a received advertisement in place and leaves the stream at its start
        public static void Decode(Stream s)
        {
            var data = new byte[s.Length];
            s.Position = 0;
            s.Read(data, 0, data.Length);
            xor_encrypt_decrypt(data);
            s.Position = 0;
            s.Write(data, 0, data.Length);
            s.Position = 0;
        }

        // Appends the tag of the bytes from offset to the end under the keys
        public static void Encode(Stream ms, int offset, UInt64 key1, UInt64 key2)
        {
            var data = new byte[ms.Length - offset];
            ms.Position = offset;
            ms.Read(data, 0, data.Length);
            ms.Write(BitConverter.GetBytes(Tag(data, 0, data.Length, key1, key2)), 0, 8);
        }

        public static UInt64 Tag(byte[] data, int offset, int count, UInt64 key1, UInt64 key2)
        {
            UInt64 h = key1 ^ 0xCBF29CE484222325;
            for (int i = offset; i < offset + count; i++)
                h = (h ^ data[i]) * 0x100000001B3;
            h ^= key2;
            h = (h ^ (h >> 29)) * 0xBF58476D1CE4E5B9;
            return h ^ (h >> 32);
        }

        // Fills the length field and appends the CRC of everything before it
        public static void Crc16Ccitt(Stream ms)
        {
            ms.Position = 0;
            ms.Write(BitConverter.GetBytes((UInt16)ms.Length), 0, 2);
            var data = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(data, 0, data.Length);
            ms.Write(BitConverter.GetBytes(Crc16Ccitt(data, 0, data.Length)), 0, 2);
        }

        // CRC-16/CCITT: polynomial 0x1021, initial value 0xFFFF
        public static UInt16 Crc16Ccitt(byte[] data, int offset, int count)
        {
            UInt16 crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (UInt16)(data[i] << 8);
                for (int b = 0; b < 8; b++)
                    crc = (crc & 0x8000) != 0 ? (UInt16)((crc << 1) ^ 0x1021) : (UInt16)(crc << 1);
            }
            return crc;
        }
    }
}
