// Stand-in for a vending/laundry machine's BLE firmware (the simulated device of the radio).
// It advertises [magic][MAC reversed][state][type][key1][key2] (28 bytes, XOR-ed), answers the
// 36-byte GATT requests with 32-byte responses, acts on a start packet the phone advertises, runs
// Idle -> Active -> Idle and rolls its keys after every command it accepts, so an old packet is
// refused. The encoding is the app's own GarlaDor.BLE.DataSecurity (found by name, as this
// assembly is built before the app).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Radio
{
    // The EquipmentState values on the wire
    public enum MachineState : byte
    {
        None = 0,
        Idle = 2,
        Active = 6,
        Service = 7
    }

    // The EquipmentType values
    public enum MachineType : byte
    {
        ClickOnce,
        PayMoney,
        ClickMulti,
        ClickOnceTime,
        ClickMultiFixed,
        PayWithCoins,
        Feedback
    }

    public class Machine
    {
        private const uint AdvPkgMagic = 0x9A7B5C3D;
        private const uint AdvPkgMagicNew = 0x9A7B5C3E;
        private const byte Protocol = 1;
        // Command codes (the positions in EquipmentCommand)
        private const int ClickOnce = 2, PayMoney = 3, ClickMulti = 4, GetStatus = 5, PayWithCoins = 6, ClickFeedback = 7,
            GotoBootloader = 8, ServiceOn = 9, ServiceOff = 10, AllowBlUpdate = 11, ReadParam = 12, WriteParam = 13, Persist = 14, HwReset = 15;
        private static readonly int[] StartCommands = { ClickOnce, PayMoney, ClickMulti, PayWithCoins, ClickFeedback };
        // Service replies: 1 = service menu not active, 2 = not supported
        private const uint NotInService = 1, NotSupported = 2;
        internal static readonly Guid RequestId = new Guid("e0a10001-5d3c-4b9a-8f6e-2a9b7c5d3e01");
        internal static readonly Guid ResponseId = new Guid("e0a10002-5d3c-4b9a-8f6e-2a9b7c5d3e01");
        internal static readonly Guid ImgIdentifyId = new Guid("e0a10003-5d3c-4b9a-8f6e-2a9b7c5d3e01");
        internal static readonly Guid ImgBlockId = new Guid("e0a10004-5d3c-4b9a-8f6e-2a9b7c5d3e01");
        public static readonly Guid ServiceId = new Guid("e0a10000-5d3c-4b9a-8f6e-2a9b7c5d3e01");

        public string Mac { get; set; }
        public MachineType Type { get; set; }
        public bool Connectable { get; set; }
        public MachineState State { get; set; } = MachineState.Idle;
        public bool InRange { get; set; } = true;
        // Signal strength at the phone (dBm)
        public int Rssi { get; set; } = -60;
        // Seconds a started machine stays Active (every start command's parameter at power-up)
        public int RunTime { get; set; } = 5;
        // The service button on the machine: SERVICE_ON works only while it is pressed
        public bool ServiceButton { get; set; }
        public int FirmwareVersion { get; set; } = 1;
        // The last start command carried out and its value (GATT iVal, or the advertised value byte)
        [JsonIgnore] public int LastCommand { get; private set; }
        [JsonIgnore] public int LastValue { get; private set; }
        [JsonIgnore] public bool BootloaderUpdateAllowed { get; private set; }

        private readonly Random _rnd = new Random();
        private ulong _key1, _key2;
        private DateTime _activeUntil;
        private Dictionary<int, int> _params, _persisted;
        private GattLink _link;
        private byte[] _response;
        private bool _restartAfterRead;
        private byte[] _img;
        private int _imgLen, _imgNext;
        private byte _imgType, _imgStatus;
        private ushort _imgVersion, _imgCrc;

        internal Machine Init()
        {
            _persisted = StartCommands.ToDictionary(c => c, c => RunTime);
            _params = new Dictionary<int, int>(_persisted);
            _activeUntil = DateTime.Now.AddSeconds(RunTime);   // a machine powered up Active runs its RunTime
            RollKeys();
            return this;
        }

        private byte[] MacBytes => Enumerable.Range(0, 6).Select(i => Convert.ToByte(Mac.Substring(2 * i, 2), 16)).ToArray();

        private void RollKeys()
        {
            var b = new byte[16];
            _rnd.NextBytes(b);
            _key1 = BitConverter.ToUInt64(b, 0);
            _key2 = BitConverter.ToUInt64(b, 8);
        }

        internal byte[] Advertisement()
        {
            var adv = new List<byte>();
            adv.AddRange(BitConverter.GetBytes(Connectable ? AdvPkgMagicNew : AdvPkgMagic));
            adv.AddRange(MacBytes.Reverse());
            adv.Add((byte)State);
            adv.Add((byte)Type);
            adv.AddRange(BitConverter.GetBytes(_key1));
            adv.AddRange(BitConverter.GetBytes(_key2));
            var data = adv.ToArray();
            Codec.Xor(data);
            return data;
        }

        internal void Tick(byte[] phoneAdvert)
        {
            if (State == MachineState.Active && DateTime.Now >= _activeUntil)
                State = MachineState.Idle;
            if (phoneAdvert != null)
                Hear(phoneAdvert);
        }

        private bool Start(int cmd, int value)
        {
            if (State != MachineState.Idle)
                return false;
            LastCommand = cmd;
            LastValue = value;
            State = MachineState.Active;
            _activeUntil = DateTime.Now.AddSeconds(_params[cmd]);
            return true;
        }

        // A start packet: [len][magic][MAC][option][value][tag][CRC], option 2/3/6 = ClickOnce/PayMoney/PayWithCoins
        private void Hear(byte[] advert)
        {
            var p = (byte[])advert.Clone();
            Codec.Xor(p);
            if (p.Length < 24)
                return;
            int len = BitConverter.ToUInt16(p, 0);
            if (len + 2 != p.Length || Codec.Crc(p, 0, len) != BitConverter.ToUInt16(p, len))
                return;
            if (BitConverter.ToUInt32(p, 2) != AdvPkgMagic || !p.Skip(6).Take(6).SequenceEqual(MacBytes))
                return;
            if (Codec.Tag(p, 6, len - 8 - 6, _key1, _key2) != BitConverter.ToUInt64(p, len - 8))
                return;
            int option = p[12];
            if (len - 8 - 12 == 2 && (option == ClickOnce || option == PayMoney || option == PayWithCoins) && Start(option, p[13]))
                RollKeys();
        }

        internal GattLink Connect()
        {
            Drop();
            return _link = new GattLink(this);
        }

        internal void Drop()
        {
            if (_link != null)
                _link.Alive = false;
            _link = null;
        }

        private void Restart()
        {
            Drop();
            State = MachineState.Idle;
            BootloaderUpdateAllowed = false;
            _params = new Dictionary<int, int>(_persisted);
            _img = null;
        }

        internal bool Write(Guid characteristic, byte[] data)
        {
            if (characteristic == RequestId)
                _response = Request(data);
            else if (characteristic == ImgIdentifyId)
                _imgStatus = ImageIdentify(data);
            else if (characteristic == ImgBlockId)
                _imgStatus = ImageBlock(data);
            else
                return false;
            return true;
        }

        internal byte[] Read(Guid characteristic)
        {
            byte[] result;
            if (characteristic == ResponseId)
            {
                result = _response ?? new byte[0];
                _response = null;
            }
            else if (characteristic == ImgIdentifyId)
            {
                result = new[] { _imgStatus };
                if (_img != null && _imgNext * 16 >= _imgLen && _imgStatus == 0)
                {
                    if (_imgType == 'B')
                        FirmwareVersion = _imgVersion;
                    _restartAfterRead = true;
                }
            }
            else
                throw new InvalidOperationException("No such characteristic");
            if (_restartAfterRead)
            {
                _restartAfterRead = false;
                Restart();
            }
            return result;
        }

        // Request: [magic u32][dst u64][key1 u64][cmd u32][value i32][key2 u64] -> Response: [magic][src][key1][sts u32][key2]
        private byte[] Request(byte[] r)
        {
            if (r.Length != 36 || BitConverter.ToUInt32(r, 0) != AdvPkgMagicNew || !r.Skip(4).Take(6).SequenceEqual(MacBytes))
                return null;
            if (BitConverter.ToUInt64(r, 12) != _key1 || BitConverter.ToUInt64(r, 28) != _key2)
                return null;
            uint? sts = Execute((int)BitConverter.ToUInt32(r, 20), BitConverter.ToInt32(r, 24));
            if (sts == null)
                return null;
            RollKeys();
            var resp = new List<byte>();
            resp.AddRange(BitConverter.GetBytes(AdvPkgMagicNew));
            resp.AddRange(r.Skip(4).Take(8));
            resp.AddRange(BitConverter.GetBytes(_key1));
            resp.AddRange(BitConverter.GetBytes(sts.Value));
            resp.AddRange(BitConverter.GetBytes(_key2));
            return resp.ToArray();
        }

        private uint? Execute(int cmd, int value)
        {
            if (cmd == GetStatus)
                return (uint)State;
            if (StartCommands.Contains(cmd))
            {
                Start(cmd, value);
                return (uint)State;
            }
            if (cmd == ServiceOn)
            {
                if (!ServiceButton)
                    return NotInService;
                State = MachineState.Service;
                return (uint)State;
            }
            if (cmd == ServiceOff)
            {
                if (State == MachineState.Service)
                    State = MachineState.Idle;
                return (uint)State;
            }
            if (cmd < GotoBootloader || cmd > HwReset)
                return null;
            if (State != MachineState.Service)
                return NotInService;
            switch (cmd)
            {
                case ReadParam:
                    return _params.TryGetValue(value & 0xFFFF, out int v) ? (uint)v : NotSupported;
                case WriteParam:
                    int code = (int)((uint)value >> 24);
                    if (!_params.ContainsKey(code))
                        return NotSupported;
                    _params[code] = value & 0xFFFFFF;
                    break;
                case Persist:
                    _persisted = new Dictionary<int, int>(_params);
                    break;
                case AllowBlUpdate:
                    BootloaderUpdateAllowed = true;
                    break;
                default: // GOTO_BOOTLOADER, HW_RESET: answer, then restart
                    _restartAfterRead = true;
                    break;
            }
            return (uint)State;
        }

        // Identify: [flags][header: "GDFW", type, protocol, version u16, length u32, crc u16, 0 u16];
        // status 0 = accepted, 1 = incompatible, 2 = bootloader update not allowed, 3 = bad header
        private byte ImageIdentify(byte[] d)
        {
            _img = null;
            if (d.Length != 17 || d[1] != 'G' || d[2] != 'D' || d[3] != 'F' || d[4] != 'W' || (d[5] != 'A' && d[5] != 'B'))
                return 3;
            if (d[5] == 'A' && !BootloaderUpdateAllowed)
                return 2;
            if (d[5] == 'B' && (d[0] & 1) == 0 && d[6] != Protocol)
                return 1;
            _imgType = d[5];
            _imgVersion = BitConverter.ToUInt16(d, 7);
            _imgLen = (int)BitConverter.ToUInt32(d, 9);
            _imgCrc = BitConverter.ToUInt16(d, 13);
            _img = new byte[_imgLen];
            _imgNext = 0;
            return 0;
        }

        // Block: [number u16][up to 16 bytes]; status 4 = image does not verify, 5 = block out of sequence
        private byte ImageBlock(byte[] d)
        {
            if (_img == null || d.Length < 3 || BitConverter.ToUInt16(d, 0) != _imgNext || _imgNext * 16 + d.Length - 2 > _imgLen)
                return 5;
            Array.Copy(d, 2, _img, _imgNext * 16, d.Length - 2);
            _imgNext++;
            if (_imgNext * 16 >= _imgLen && Codec.Crc(_img, 0, _imgLen) != _imgCrc)
                return 4;
            return 0;
        }

        // The app's packet encoding (GarlaDor.BLE.DataSecurity)
        private static class Codec
        {
            private static readonly System.Type DataSecurity = System.Type.GetType("GarlaDor.BLE.DataSecurity, GarlaDor", true);

            private static T Method<T>(string name) where T : Delegate
            {
                var parameters = typeof(T).GetMethod("Invoke").GetParameters().Select(p => p.ParameterType).ToArray();
                return (T)DataSecurity.GetMethod(name, BindingFlags.Public | BindingFlags.Static, parameters).CreateDelegate(typeof(T));
            }

            public static readonly Action<byte[]> Xor = Method<Action<byte[]>>("xor_encrypt_decrypt");
            public static readonly Func<byte[], int, int, ushort> Crc = Method<Func<byte[], int, int, ushort>>("Crc16Ccitt");
            public static readonly Func<byte[], int, int, ulong, ulong, ulong> Tag = Method<Func<byte[], int, int, ulong, ulong, ulong>>("Tag");
        }
    }
}
