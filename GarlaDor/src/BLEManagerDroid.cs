/*
 * Implements the BLE manager on Android, with Init installing an instance as BLEManager.Inst. It
 * drives the system Bluetooth adapter to broadcast non-connectable advertisements carrying
 * manufacturer data. Start and stop share one callback instance and an advertising flag, so
 * StopAdvertisement only calls the advertiser after a start has been issued. The advertise,
 * capability and enable methods return early or report false when the Bluetooth system service was
 * not obtained.
 */
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using GarlaDor.BLE;
using System;
using System.Linq;

namespace GarlaDor
{
    class BLEManagerDroid : BLEManager
    {
        private BluetoothManager _bluetoothManager;
        private Context _ctx;
        private bool _isAdvertising;

        public static void Init(Context ctx)
        {
            BLEManager.Inst = new BLEManagerDroid(ctx);
        }

        /// <summary>
        /// One callback object serves both StartAdvertising and StopAdvertising, because Android
        /// matches a stop to its start by that callback.
        /// </summary>
        private AdvertiseCallback ac = new BleAdvertiseCallback();

        protected BLEManagerDroid(Context ctx)
        {
            _ctx = ctx;

            _bluetoothManager = (BluetoothManager)_ctx.GetSystemService(Context.BluetoothService);
        }

        public override void StartAdvertisement(Byte[] data)
        {
            if (_bluetoothManager == null)
                return;

            var adapter = _bluetoothManager.Adapter;

            var advSett = new AdvertiseSettings.Builder();
            advSett.SetAdvertiseMode(AdvertiseMode.LowLatency);
            advSett.SetConnectable(false);
            // A timeout of zero keeps advertising with no time limit, until StopAdvertisement is
            // called.
            advSett.SetTimeout(0);
            advSett.SetTxPowerLevel(AdvertiseTx.PowerHigh);

            var advData = new AdvertiseData.Builder();
            advData.SetIncludeDeviceName(false);
            advData.SetIncludeTxPowerLevel(false);

            if (data != null)
            {
                // The first two bytes form the manufacturer id in little-endian order and the rest
                // is the payload; for example {0x59, 0x00, 0xAA} gives id 0x0059 and payload
                // {0xAA}. Data must therefore hold at least two bytes.
                var mfgDataId = (data[1] << 8) | data[0];
                advData.AddManufacturerData(mfgDataId, data.Skip(2).ToArray());
            }

            var le = adapter.BluetoothLeAdvertiser;
            le?.StartAdvertising(advSett.Build(), advData.Build(), ac);
            // The start result arrives later through the shared callback, which only logs it; the
            // flag records that a start was requested.
            _isAdvertising = true;
        }

        public override void StopAdvertisement()
        {
            if (_bluetoothManager == null)
                return;

            var adapter = _bluetoothManager.Adapter;

            if (_isAdvertising)
            {
                var le = adapter.BluetoothLeAdvertiser;
                le?.StopAdvertising(ac);
                _isAdvertising = false;
            }
        }

        public override bool IsCapable()
        {
            if (_bluetoothManager == null)
                return false;

            var adapter = _bluetoothManager.Adapter;

            return adapter.IsMultipleAdvertisementSupported && adapter.IsOffloadedFilteringSupported &&
                   adapter.IsOffloadedScanBatchingSupported;
        }

        public override void TryToEnableBle()
        {
            if (!IsEnabled())
            {
                if (_bluetoothManager == null)
                    return;

                _bluetoothManager.Adapter?.Enable();
                // Enable only begins switching the adapter on, so the pause gives it time to reach
                // TurningOn or On before callers continue.
                System.Threading.Thread.Sleep(500);
            }
        }

        public override bool IsEnabled()
        {
            // TurningOn counts as enabled, so TryToEnableBle does not request enabling again while
            // the adapter is powering up.
            if (_bluetoothManager == null || _bluetoothManager.Adapter == null)
                return false;
            else
                return (_bluetoothManager.Adapter.State == Android.Bluetooth.State.On ||
                        _bluetoothManager.Adapter.State == Android.Bluetooth.State.TurningOn);
        }

    }
    /// <summary>
    /// Writes the start outcome to the console and then defers to the base implementation.
    /// </summary>
    public class BleAdvertiseCallback: AdvertiseCallback
    {
        public override void OnStartFailure(AdvertiseFailure errorCode)
        {
            Console.WriteLine("Adevertise start failure {0}", errorCode);
            base.OnStartFailure(errorCode);
        }

        public override void OnStartSuccess(AdvertiseSettings settingsInEffect)
        {
            Console.WriteLine("Adevertise start success {0}", settingsInEffect.Mode);
            base.OnStartSuccess(settingsInEffect);
        }
    }

}
