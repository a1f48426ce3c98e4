// Stand-in for Mono.Android's Android.Bluetooth.LE advertising: the phone's advertisement goes on
// the simulated radio (stubs/Radio), where the machines in range hear it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Bluetooth.LE
{
    public enum AdvertiseMode
    {
        LowLatency = 2
    }

    public enum AdvertiseTx
    {
        PowerHigh = 3
    }

    public enum AdvertiseFailure
    {
        DataTooLarge = 1,
        AlreadyStarted = 3
    }

    public class AdvertiseSettings : Java.Lang.Object
    {
        public AdvertiseMode Mode { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly AdvertiseSettings _s = new AdvertiseSettings();

            public Builder SetAdvertiseMode(AdvertiseMode mode) { _s.Mode = mode; return this; }
            // The simulated radio has no GATT server on the phone, no range by power and no end of an
            // advertisement but StopAdvertising: the app's settings (not connectable, high power, no
            // timeout) are what it does anyway.
            public Builder SetConnectable(bool connectable) { return this; }
            public Builder SetTimeout(int timeoutMillis) { return this; }
            public Builder SetTxPowerLevel(AdvertiseTx level) { return this; }
            public AdvertiseSettings Build() { return _s; }
        }
    }

    public class AdvertiseData : Java.Lang.Object
    {
        public IDictionary<int, byte[]> ManufacturerSpecificData { get; } = new Dictionary<int, byte[]>();

        public class Builder : Java.Lang.Object
        {
            private readonly AdvertiseData _d = new AdvertiseData();

            // The advertisement carries the manufacturer record only (the app includes neither).
            public Builder SetIncludeDeviceName(bool include) { return this; }
            public Builder SetIncludeTxPowerLevel(bool include) { return this; }
            public Builder AddManufacturerData(int manufacturerId, byte[] data) { _d.ManufacturerSpecificData[manufacturerId] = data; return this; }
            public AdvertiseData Build() { return _d; }
        }
    }

    public abstract class AdvertiseCallback : Java.Lang.Object
    {
        public virtual void OnStartFailure(AdvertiseFailure errorCode) { }
        public virtual void OnStartSuccess(AdvertiseSettings settingsInEffect) { }
    }

    public class BluetoothLeAdvertiser : Java.Lang.Object
    {
        // Legacy advertising carries 31 bytes; the manufacturer record's length and type take 2
        private const int MaxManufacturerData = 29;
        private AdvertiseCallback _current;

        public void StartAdvertising(AdvertiseSettings settings, AdvertiseData advertiseData, AdvertiseCallback callback)
        {
            var record = advertiseData.ManufacturerSpecificData
                .Select(m => new[] { (byte)m.Key, (byte)(m.Key >> 8) }.Concat(m.Value).ToArray()).FirstOrDefault();
            if (_current != null)
                callback.OnStartFailure(AdvertiseFailure.AlreadyStarted);
            else if (record != null && record.Length > MaxManufacturerData)
                callback.OnStartFailure(AdvertiseFailure.DataTooLarge);
            else
            {
                _current = callback;
                Radio.Air.PhoneAdvertise(record);
                callback.OnStartSuccess(settings);
            }
        }

        public void StopAdvertising(AdvertiseCallback callback)
        {
            if (callback != _current)
                return;
            _current = null;
            Radio.Air.PhoneAdvertise(null);
        }
    }
}
