// Stand-in for the Plugin.BLE package (not served by any registry here): the phone's BLE adapter
// over the simulated radio. A device's Id is the Android form 00000000-0000-0000-0000-<MAC>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Radio;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();

        private class BluetoothLE : IBluetoothLE
        {
            public IAdapter Adapter { get; } = new Adapter();
        }
    }

    internal class Adapter : IAdapter
    {
        private readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();

        public event EventHandler<DeviceEventArgs> DeviceAdvertised;
        public int ScanTimeout { get; set; } = 10000;
        public bool IsScanning { get; private set; }

        public IReadOnlyList<IDevice> ConnectedDevices
        {
            get { lock (_devices) return _devices.Values.Where(d => d.Link != null && d.Link.IsAlive).ToList(); }
        }

        private Device DeviceOf(string mac)
        {
            lock (_devices)
            {
                if (!_devices.TryGetValue(mac, out var dev))
                    _devices[mac] = dev = new Device(mac);
                return dev;
            }
        }

        private void OnAdvertised(Machine m, byte[] data)
        {
            var dev = DeviceOf(m.Mac);
            dev.Rssi = m.Rssi;
            dev.AdvertisementRecords = new[] { new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, data) };
            DeviceAdvertised?.Invoke(this, new DeviceEventArgs { Device = dev });
        }

        // Scans for ScanTimeout ms, or until cancelled
        public async Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
        {
            if (IsScanning)
                throw new InvalidOperationException("Already scanning");
            IsScanning = true;
            Air.Advertised += OnAdvertised;
            try
            {
                await Task.Delay(ScanTimeout, cancellationToken);
            }
            catch (TaskCanceledException)
            {
            }
            finally
            {
                Air.Advertised -= OnAdvertised;
                IsScanning = false;
            }
        }

        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, CancellationToken cancellationToken = default)
        {
            string mac = deviceGuid.ToString("N").Substring(20).ToUpperInvariant();
            // The fixed 100 ms wait honours the token and stands in for the connection time; a
            // cancelled token ends the call before any link is made.
            await Task.Delay(100, cancellationToken);
            var link = Air.Connect(mac);
            if (link == null)
                throw new DeviceConnectionException("Device not reachable");
            var dev = DeviceOf(mac);
            dev.Link = link;
            return dev;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            ((Device)device).Link?.Close();
            return Task.CompletedTask;
        }
    }

    internal class Device : IDevice
    {
        internal GattLink Link;

        public Device(string mac)
        {
            Id = Guid.Parse("00000000-0000-0000-0000-" + mac);
        }

        public Guid Id { get; }
        public int Rssi { get; internal set; }
        public IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; internal set; } = new AdvertisementRecord[0];

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            var link = Link;
            if (link == null || !link.IsAlive)
                throw new DeviceConnectionException("Not connected");
            // A missing or dropped link throws here before any task is returned, rather than
            // giving a faulted task.
            return Task.FromResult<IService>(id == Machine.ServiceId ? new Service(link) : null);
        }
    }

    internal class Service : IService
    {
        private readonly GattLink _link;

        public Service(GattLink link)
        {
            _link = link;
        }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            // Any id yields a characteristic, with no check that the machine offers it; Plugin.BLE
            // gives null for a characteristic the service lacks.
            return Task.FromResult<ICharacteristic>(new Characteristic(_link, id));
        }
    }

    internal class Characteristic : ICharacteristic
    {
        private readonly GattLink _link;

        public Characteristic(GattLink link, Guid id)
        {
            _link = link;
            Id = id;
        }

        public Guid Id { get; }

        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            // There is no check that the characteristic allows writing, which Plugin.BLE makes;
            // the token only stops the write from starting, and a dropped link gives false.
            return Task.Run(() => _link.Write(Id, data), cancellationToken);
        }

        public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
        {
            return Task.Run(() => _link.Read(Id), cancellationToken);
        }
    }
}
