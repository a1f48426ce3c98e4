// Stand-in for the Plugin.BLE package's abstractions (not served by any registry here): the
// members the app calls, over the simulated radio (stubs/Radio).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// Only the manufacturer data type is defined here; the Plugin.BLE enum also names the other
    /// advertisement record types, such as flags and local names.
    /// </summary>
    public enum AdvertisementRecordType
    {
        ManufacturerSpecificData = 0xFF
    }

    public class AdvertisementRecord
    {
        public AdvertisementRecord(AdvertisementRecordType type, byte[] data)
        {
            Type = type;
            Data = data;
        }

        public AdvertisementRecordType Type { get; }
        public byte[] Data { get; }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    using Plugin.BLE.Abstractions.EventArgs;

    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceAdvertised;
        int ScanTimeout { get; set; }
        IReadOnlyList<IDevice> ConnectedDevices { get; }
        Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default);
        Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        Guid Id { get; }
        int Rssi { get; }
        IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }
        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
    }

    public interface IService
    {
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default);
        Task<byte[]> ReadAsync(CancellationToken cancellationToken = default);
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    using Plugin.BLE.Abstractions.Contracts;

    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    /// <summary>
    /// This exception carries only a message; the Plugin.BLE one also takes the device's id and
    /// name.
    /// </summary>
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string message) : base(message)
        {
        }
    }
}
