/*
 * Runs BLE scanning as a loop of fixed-length scan windows on a background task. A shared flag
 * pair under _sync decides whether the loop keeps going, and the Start, Stop, Suspend and Resume
 * calls can come from any thread. Each advertisement is passed to EquipmentManager as it arrives.
 * Each window that runs to its end, without being cancelled, bumps SessionNo and clears that
 * manager's scan data. Connections are tracked by device Guid, and GATT traffic goes through a new
 * BLEGattClient for each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarlaDor.Equipment;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;

namespace GarlaDor.BLE
{
    /// <summary>
    /// The BLE side of the app: scans in windows through Plugin.BLE and hands every advertisement to
    /// EquipmentManager, counts the windows in SessionNo, keeps the GATT links by device Guid and
    /// leaves advertising to the platform subclass. Scanning runs while started and not suspended.
    /// </summary>
    public abstract class BLEManager
    {
        public static BLEManager Inst { get; set; }

        // One scan window; EquipmentManager counts a machine as gone after two windows without it
        private const int ScanWindowMs = 1000;
        /// <summary>
        /// The connect CancellationTokenSource cancels itself after this many milliseconds, unless
        /// CancelConnect cancels it first.
        /// </summary>
        private const int ConnectTimeoutMs = 10000;

        private readonly IAdapter _adapter = CrossBluetoothLE.Current.Adapter;
        /// <summary>
        /// Guards _scanOn, _suspended, _scanLoop and _scanStop, so that a flag change and the
        /// loop's start-or-exit decision cannot interleave.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Holds the token source of each pending Connect, so CancelConnect can reach it by device
        /// Guid.
        /// </summary>
        private readonly Dictionary<Guid, CancellationTokenSource> _connecting = new Dictionary<Guid, CancellationTokenSource>();
        private bool _scanOn, _suspended, _scanLoop;
        private CancellationTokenSource _scanStop;

        public uint SessionNo { get; private set; }

        protected BLEManager()
        {
            // ScanTimeout makes each StartScanningForDevicesAsync call end after one window, which
            // is how the loop gets its windows.
            _adapter.ScanTimeout = ScanWindowMs;
            _adapter.DeviceAdvertised += (s, e) => EquipmentManager.Inst.CollectAdvData(e.Device);
        }

        public abstract void StartAdvertisement(byte[] data);
        public abstract void StopAdvertisement();
        public abstract bool IsCapable();
        public abstract void TryToEnableBle();
        public abstract bool IsEnabled();

        public void SetAdvData(byte[] data)
        {
            StopAdvertisement();
            if (data != null)
                StartAdvertisement(data);
        }

        public void StartScanning() { SetScanning(true, _suspended); }
        public void StopScanning() { SetScanning(false, _suspended); }
        public void SuspendScanning() { SetScanning(_scanOn, true); }
        public void ResumeScanning() { SetScanning(_scanOn, false); }

        /// <summary>
        /// Stopping or suspending cancels the current window at once. Starting only launches a loop
        /// when none is running; otherwise the running loop picks up the new flags at its next
        /// check.
        /// </summary>
        private void SetScanning(bool on, bool suspended)
        {
            lock (_sync)
            {
                _scanOn = on;
                _suspended = suspended;
                if (!_scanOn || _suspended)
                    _scanStop?.Cancel();
                else if (!_scanLoop)
                {
                    _scanLoop = true;
                    Task.Run(ScanLoop);
                }
            }
        }

        /// <summary>
        /// Rechecks the flags before every window and clears _scanLoop under the same lock as it
        /// exits, so SetScanning can start a fresh loop afterwards.
        /// </summary>
        private async Task ScanLoop()
        {
            while (true)
            {
                CancellationTokenSource stop;
                lock (_sync)
                {
                    if (!_scanOn || _suspended)
                    {
                        _scanLoop = false;
                        return;
                    }
                    stop = _scanStop = new CancellationTokenSource();
                }
                try
                {
                    await _adapter.StartScanningForDevicesAsync(cancellationToken: stop.Token);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("BLE scan failed: {0}", ex.Message);
                    // After a failed scan it waits one window before retrying, so a failing
                    // adapter is not called in a tight loop.
                    await Task.Delay(ScanWindowMs);
                    continue;
                }
                // Only a full window counts as a session
                if (!stop.IsCancellationRequested)
                {
                    SessionNo++;
                    EquipmentManager.Inst.ClearScanData();
                }
            }
        }

        private IDevice ConnectedDevice(Guid deviceId)
        {
            return _adapter.ConnectedDevices.FirstOrDefault(d => d.Id == deviceId);
        }

        public bool IsConnected(Guid deviceId)
        {
            return ConnectedDevice(deviceId) != null;
        }

        public async Task<bool> Connect(Guid deviceId)
        {
            // A connect attempt ends with false on timeout, cancellation or any error, and never
            // throws.
            var cts = new CancellationTokenSource(ConnectTimeoutMs);
            lock (_connecting)
                _connecting[deviceId] = cts;
            try
            {
                return await _adapter.ConnectToKnownDeviceAsync(deviceId, cancellationToken: cts.Token) != null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("BLE connect failed: {0}", ex.Message);
                return false;
            }
            finally
            {
                lock (_connecting)
                    _connecting.Remove(deviceId);
            }
        }

        public void CancelConnect(Guid deviceId)
        {
            lock (_connecting)
                if (_connecting.TryGetValue(deviceId, out var cts))
                    cts.Cancel();
        }

        /// <summary>
        /// Starts the disconnect without awaiting it. True only means a connected device was found
        /// and the request was sent.
        /// </summary>
        public bool Disconnect(Guid deviceId)
        {
            var dev = ConnectedDevice(deviceId);
            if (dev == null)
                return false;
            _adapter.DisconnectDeviceAsync(dev);
            return true;
        }

        // The GATT client of a connected device, or null
        internal BLEGattClient GattClient(Guid deviceId)
        {
            var dev = ConnectedDevice(deviceId);
            return dev == null ? null : new BLEGattClient(dev);
        }

        /// <summary>
        /// Returns null both when the device is not connected and when the transaction fails, so
        /// callers cannot tell the two cases apart.
        /// </summary>
        public async Task<byte[]> SendReceive(Guid deviceId, byte[] request)
        {
            var client = GattClient(deviceId);
            if (client == null)
                return null;
            try
            {
                return await client.Transaction(request);
            }
            catch (BTGattClientException ex)
            {
                Console.WriteLine("BLE transaction failed: {0}", ex.Message);
                return null;
            }
        }
    }
}
