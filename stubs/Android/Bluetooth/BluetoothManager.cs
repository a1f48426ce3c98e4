// Stand-in for Mono.Android's Android.Bluetooth: the phone's Bluetooth service and adapter, over
// the simulated radio (stubs/Radio). The service is registered in Context.SystemServices when the
// stand-ins load.
using System.Runtime.CompilerServices;
using Android.Bluetooth.LE;
using Android.Content;

namespace Android.Bluetooth
{
    public enum State
    {
        TurningOn = 11,
        On = 12
    }

    public class BluetoothManager : Java.Lang.Object
    {
        [ModuleInitializer]
        internal static void Register()
        {
            lock (Context.SystemServices)
                Context.SystemServices[Context.BluetoothService] = new BluetoothManager();
        }

        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        private readonly BluetoothLeAdvertiser _advertiser = new BluetoothLeAdvertiser();

        public State State { get; private set; } = State.On;

        public bool Enable()
        {
            State = State.On;
            return true;
        }

        // The advertiser exists only while Bluetooth is on
        public BluetoothLeAdvertiser BluetoothLeAdvertiser => State == State.On ? _advertiser : null;

        public bool IsMultipleAdvertisementSupported => true;
        public bool IsOffloadedFilteringSupported => true;
        public bool IsOffloadedScanBatchingSupported => true;
    }
}
