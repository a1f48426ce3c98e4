// Stand-in for the radio between the phone and the machines (there is no Bluetooth here).
// Machines of a data file sit in or out of range; every tick each machine in range hears what the
// phone advertises and advertises itself to the phone's scanners. GATT links run to connectable
// machines in range and drop when the machine leaves range or restarts. Everything on the air
// happens under one lock, so a machine's keys never change between an advertisement and its delivery.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

namespace Radio
{
    public static class Air
    {
        public const int TickMs = 250;
        internal static readonly object Sync = new object();
        private static readonly List<Machine> _machines = new List<Machine>();
        private static byte[] _phoneAdvert;
        private static Thread _thread;

        // A machine in range advertised (machine, manufacturer data); raised on the radio thread
        internal static event Action<Machine, byte[]> Advertised;

        // Loads the machines of a data file (a JSON array of {Mac, Type, Connectable, State, ...}), in range
        public static void Load(string path)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };
            options.Converters.Add(new JsonStringEnumConverter());
            var machines = JsonSerializer.Deserialize<List<Machine>>(File.ReadAllText(path), options);
            lock (Sync)
            {
                foreach (var m in _machines)
                    m.Drop();
                _machines.Clear();
                foreach (var m in machines)
                    _machines.Add(m.Init());
                if (_thread == null)
                {
                    _thread = new Thread(Run) { IsBackground = true, Name = "Radio" };
                    _thread.Start();
                }
            }
        }

        public static Machine Find(string mac)
        {
            lock (Sync)
                return _machines.FirstOrDefault(m => string.Equals(m.Mac, mac, StringComparison.OrdinalIgnoreCase));
        }

        public static void SetInRange(string mac, bool inRange)
        {
            lock (Sync)
            {
                var m = Find(mac);
                m.InRange = inRange;
                if (!inRange)
                    m.Drop();
            }
        }

        // The phone's advertisement: manufacturer data [id low][id high][payload], or null to stop
        internal static void PhoneAdvertise(byte[] data)
        {
            lock (Sync)
                _phoneAdvert = data;
        }

        // A GATT link to a connectable machine in range, or null
        internal static GattLink Connect(string mac)
        {
            lock (Sync)
            {
                var m = Find(mac);
                return m != null && m.InRange && m.Connectable ? m.Connect() : null;
            }
        }

        private static void Run()
        {
            while (true)
            {
                lock (Sync)
                {
                    foreach (var m in _machines.Where(x => x.InRange))
                    {
                        m.Tick(_phoneAdvert);
                        Advertised?.Invoke(m, m.Advertisement());
                    }
                }
                Thread.Sleep(TickMs);
            }
        }
    }

    // A GATT link from the phone to a machine
    public class GattLink
    {
        internal readonly Machine Machine;
        internal bool Alive = true;

        internal GattLink(Machine machine)
        {
            Machine = machine;
        }

        public bool IsAlive
        {
            get { lock (Air.Sync) return Alive; }
        }

        internal bool Write(Guid characteristic, byte[] data)
        {
            lock (Air.Sync)
                return Alive && Machine.Write(characteristic, data);
        }

        internal byte[] Read(Guid characteristic)
        {
            lock (Air.Sync)
            {
                if (!Alive)
                    throw new InvalidOperationException("The link to " + Machine.Mac + " is lost");
                return Machine.Read(characteristic);
            }
        }

        internal void Close()
        {
            lock (Air.Sync)
                Alive = false;
        }
    }
}
