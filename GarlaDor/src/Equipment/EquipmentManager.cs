/*
 * Tracks nearby equipment from BLE advertisement records and sends it commands in two ways.
 * CollectAdvData decodes each matching manufacturer record into an Equipment in a shared list,
 * updating state, keys and session number, and GetEquipments hands out a filtered copy under the
 * same lock. StartEquipment builds an encoded and xored packet that BLEManager advertises, then a
 * background thread polls the equipment's advertised state until it matches the requested one or
 * times out, clears the advertisement and calls back. The connection-based commands first refresh
 * status over a connection, then send one request and parse the reply. Demo mode swaps in two
 * fixed units and a simulated success.
 */
using System;
using System.Threading;
using System.IO;
using Xamarin.Forms;
using System.Threading.Tasks;

using System.Collections.Generic;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using GarlaDor.BLE;
using Android.OS;

namespace GarlaDor.Equipment
{
    //
    // Helper class for the status wait thread
    //
    internal class AwaitStatusData
    {
        /// <summary>
        /// Bundles the equipment and callback into the single object a ParameterizedThreadStart
        /// accepts; AwaitStatusChange casts it back and returns without calling back if the cast
        /// fails.
        /// </summary>
        public Equipment eq;
        public EquipmentManager.CmdResultCallback callback;
    }

    internal class EquipmentManager
    {
        private bool _isDemoMode = false;

        public bool IsInDemoMode
        {
            get { return _isDemoMode; }
            set { _isDemoMode = value; }
        }

        /// <summary>
        /// Created on first use of the type, so BackendService.Init runs then through the
        /// constructor.
        /// </summary>
        public static EquipmentManager Inst = new EquipmentManager();

        // Equipment for demo mode
        private Equipment _demoUnit1 = new Equipment() { RealMAC = new BLEAddress("000000000006") };
        /// <summary>
        /// The two demo units are recognised by reference in IsEquipmentAvailable and returned
        /// directly by GetEquipments in demo mode, bypassing its InfoLoaded and State filter.
        /// </summary>
        private Equipment _demoUnit2 = new Equipment() { RealMAC = new BLEAddress("000000000007") };

        public EquipmentManager()
        {
            // Init back end service
            BackendService.Init();
        }

        /// <summary>
        /// Fetches backend data for the demo units one after another; being async void, callers
        /// cannot await it, so the InfoLoaded flags may still be unset right after it returns.
        /// </summary>
        public async void Init()
        {
            _demoUnit1.InfoLoaded = await BackendService.FetchBackendData(_demoUnit1);
            _demoUnit2.InfoLoaded = await BackendService.FetchBackendData(_demoUnit2);
        }

        /// <summary>
        /// Same reset AwaitStatusChange performs when its wait ends.
        /// </summary>
        public void FinishCommand()
        {
            // Reset package length to zero (device not active)
            BLEManager.Inst.SetAdvData(null);
        }

        public delegate void CmdResultCallback(Equipment eq, EquipmentResponse response);

        /// <summary>
        /// In real mode the command is broadcast as advertisement data rather than sent over a
        /// connection; in demo mode nothing is broadcast and only the wait thread runs, which
        /// reports Ok after about ten polls.
        /// </summary>
        public void StartEquipment(Equipment eq, CmdResultCallback callback)
        {
            // Is this a real machine?
            if (!Inst.IsInDemoMode)
            {
                UInt16 len = 0; // Excluding the length byte
                // The stream starts sized to AdvPkgLen but can grow; BinaryWriter writes integers
                // little-endian, low byte first.
                MemoryStream ms = new MemoryStream((int)Equipment.AdvPkgLen);
                BinaryWriter writer = new BinaryWriter(ms);

                writer.Write(len);
                writer.Write(Equipment.AdvPkgMagic);
                writer.Write(eq.RealMAC.ToBytes());

                if (eq.Type == EquipmentType.ClickOnce)
                {
                    writer.Write((byte)EquipmentCommand.ClickOnce);
                    writer.Write((byte)0x77); // Normal duration
                }
                else if (eq.Type == EquipmentType.PayMoney)
                {
                    writer.Write((byte)EquipmentCommand.PayMoney);
                    // Price is sent in half units: 3.5 becomes 7, and the byte cast truncates any
                    // remainder, so 3.7 (7.4 half units) also becomes 7.
                    writer.Write((byte)((double)eq.Price / 0.5));
                }
                else if (eq.Type == EquipmentType.PayWithCoins)
                {
                    writer.Write((byte)EquipmentCommand.PayWithCoins);
                    writer.Write((byte)((double)eq.Price / 0.5));
                }

                // Encode and the checksum act on the stream before it is copied, so the xor pass
                // below covers whatever they leave in it along with the fields above.
                DataSecurity.Encode(ms, 6, eq.Key1, eq.Key2);
                DataSecurity.Crc16Ccitt(ms);

                // Encrypt it all
                var data = ms.ToArray();
                DataSecurity.xor_encrypt_decrypt(data);

                // Configure BLE manager
                BLEManager.Inst.SetAdvData(data);

                // Remember I'm on
                eq.RequestState = EquipmentState.AwaitingStart;
            }

            // Activate helper thread to wait for BLE update
            AwaitStatusData statusData = new AwaitStatusData();
            statusData.eq = eq;
            statusData.callback = callback;

            // A dedicated thread does the polling so the caller returns at once; the callback
            // therefore runs on that thread, not the caller's.
            new Thread(new ParameterizedThreadStart(AwaitStatusChange)).Start(statusData);
        }

        // Establishes or subscribes to the connection..
        public async Task<bool> EstablishConnection(Equipment eq)
        {
            // Connect runs only when IsConnected is false, because || short-circuits.
            return (BLEManager.Inst.IsConnected(eq.Guid) ||
                    await BLEManager.Inst.Connect(eq.Guid)
                );
        }

        public bool CloseConnection(Equipment eq)
        {
            return BLEManager.Inst.Disconnect(eq.Guid);
        }

        /// <summary>
        /// Returns false both when no connection can be made and when SendReceive yields null; only
        /// a reply updates eq through ParseStatusResponse.
        /// </summary>
        public async Task<bool> UpdateEquipmentStatus(Equipment eq)
        {
            // First: Establish connection
            if (await EstablishConnection(eq))
            {
                var request = eq.GetStatusRequest();

                var response = await BLEManager.Inst.SendReceive(eq.Guid, request);

                if (response != null)
                {
                    eq.ParseStatusResponse(response);
                    return true;
                }
            }

            return false;
        }

        //
        // These interfaces acknowdge the Response object
        //
        public async Task<EquipmentResponse> ClickEquipmentOnce(Equipment eq)
        {
            // Update state and key's
            if (await UpdateEquipmentStatus(eq))
            {
                // The status refresh just above is what sets State, so a unit already running is
                // reported as Active and no click is sent.
                if (eq.State == EquipmentState.Active)
                    return EquipmentResponse.Active;

                var request = eq.GetClickOnceRequest();
                var response = await BLEManager.Inst.SendReceive(eq.Guid, request);

                if (response != null)
                {
                    eq.ParseStatusResponse(response);
                    return EquipmentResponse.Ok;
                }
                else
                    return EquipmentResponse.NoResponse;
            }
            // NoConnection also covers a connection that opened but gave no status reply, since
            // UpdateEquipmentStatus reports both as false.
            return EquipmentResponse.NoConnection;
        }

        public async Task<EquipmentResponse> ClickEquipmentMulti(Equipment eq)
        {
            // Update state and key's
            if (await UpdateEquipmentStatus(eq))
            {
                // Same guard as the single click: an active unit gets no request.
                if (eq.State == EquipmentState.Active)
                    return EquipmentResponse.Active;

                var request = eq.GetClickMultiRequest();
                var response = await BLEManager.Inst.SendReceive(eq.Guid, request);

                if (response != null)
                {
                    eq.ParseStatusResponse(response);
                    return EquipmentResponse.Ok;
                }
                else
                    return EquipmentResponse.NoResponse;
            }
            return EquipmentResponse.NoConnection;
        }

        public async Task<EquipmentResponse> TransferMoneyToEquipment(Equipment eq)
        {
            // Update state and key's
            if (await UpdateEquipmentStatus(eq))
            {
                // An active unit receives no money request.
                if (eq.State == EquipmentState.Active)
                    return EquipmentResponse.Active;

                var request = eq.GetSendMoneyRequest();
                var response = await BLEManager.Inst.SendReceive(eq.Guid, request);

                if (response != null)
                {
                    eq.ParseStatusResponse(response);
                    return EquipmentResponse.Ok;
                }
                else
                    return EquipmentResponse.NoResponse;
            }
            return EquipmentResponse.NoConnection;
        }

        public async Task<EquipmentResponse> UnlockEquipment(Equipment eq)
        {
            // Update state and key's
            if (await UpdateEquipmentStatus(eq))
            {
                // An active unit receives no unlock request.
                if (eq.State == EquipmentState.Active)
                    return EquipmentResponse.Active;

                var request = eq.UnlockEquipmentRequest();
                var response = await BLEManager.Inst.SendReceive(eq.Guid, request);

                if (response != null)
                {
                    eq.ParseStatusResponse(response);
                    return EquipmentResponse.Ok;
                }
                else
                    return EquipmentResponse.NoResponse;
            }
            return EquipmentResponse.NoConnection;
        }


        public bool IsEquipmentAvailable(Equipment eq)
        {
            if (eq == _demoUnit1 || eq == _demoUnit2)
                return true;

            // Unsigned subtraction: with SessionNo 12 and LastSessionNo 10 the delta is 2,
            // available on both platforms; a LastSessionNo above SessionNo wraps to a huge delta
            // and reads as unavailable.
            UInt64 deltaSession = BLEManager.Inst.SessionNo - eq.LastSessionNo;
            // ADV period between .5s and 1.2s
            return deltaSession <= (uint)(Device.RuntimePlatform == Device.iOS ? 5 : 2);
        }

        /// <summary>
        /// Only State is reset and entries stay in the list; GetEquipments skips them until a new
        /// advertisement sets State again.
        /// </summary>
        public void ClearScanData()
        {
            // Mark equipment that is no longer advertising as gone
            for (int i = equipts.Count - 1; i >= 0; i--)
            {
                if (IsEquipmentAvailable(equipts[i]) == false)
                    equipts[i].State = EquipmentState.None;
            }
        }

        // If equipment exists we update it, else we create a new one
        private List<Equipment> equipts = new List<Equipment>();
        /// <summary>
        /// Expects, after Decode, a 4-byte magic, 6 MAC bytes in reverse order, a state byte, a
        /// type byte and two 8-byte keys, read little-endian; other record types, lengths or magics
        /// are ignored. Being async void, callers do not wait for the backend fetch.
        /// </summary>
        public async void CollectAdvData(IDevice dev)
        {
            foreach (AdvertisementRecord raw in dev.AdvertisementRecords)
            {
                if (raw.Type == Plugin.BLE.Abstractions.AdvertisementRecordType.ManufacturerSpecificData &&
                    raw.Data.Length == Equipment.AdvPkgLen)
                {
                    BinaryReader reader = new BinaryReader(new MemoryStream(raw.Data));

                    DataSecurity.Decode(reader.BaseStream);

                    uint magic = reader.ReadUInt32();

                    if (magic == Equipment.AdvPkgMagic || magic == Equipment.AdvPkgMagicNew)
                    {
                        byte[] macBytes = reader.ReadBytes(6);
                        Array.Reverse(macBytes);
                        BLEAddress addr = new BLEAddress(macBytes);

                        // Entries are keyed by MAC, so a unit seen under a new device Id keeps its
                        // entry and just takes the new Guid.
                        Equipment eq = equipts.Find(x => x.RealMAC.Equals(addr));
                        bool found = (eq != null);
                        if (!found)
                        {
                            eq = new Equipment();
                            eq.RealMAC = addr;
                            // GetEquipments enumerates the list under this lock on another thread.
                            lock (equipts) equipts.Add(eq);
                        }

                        // Only the new magic marks a unit as connectable.
                        eq.Connectable = (magic == Equipment.AdvPkgMagicNew);
                        eq.Guid = dev.Id;
                        eq.Rssi = dev.Rssi;
                        // Stamped with the current session so IsEquipmentAvailable can judge how
                        // recently it was heard.
                        eq.LastSessionNo = BLEManager.Inst.SessionNo;
                        eq.State = (EquipmentState)reader.ReadByte();
                        byte equipmentType = reader.ReadByte();
                        eq.Key1 = reader.ReadUInt64();
                        eq.Key2 = reader.ReadUInt64();

                        // Update name for new equipment
                        if ((eq.InfoLoaded == false && found == false) || (DateTime.Now - eq.InfoLoadedTimestamp).TotalMinutes > 30)
                        {
                            eq.InfoLoaded = await BackendService.FetchBackendData(eq);
                            eq.InfoLoadedTimestamp = DateTime.Now;
                        }
                    }
                }
            }
        }

        // Forces reload of equipments
        public void InvalidateEquipments()
        {
            for (int i = equipts.Count - 1; i >= 0; i--)
            {
                // None hides the unit from GetEquipments until its next advertisement.
                equipts[i].State = EquipmentState.None;
                // A unit loaded 5 minutes ago now looks 65 minutes old, past the 30-minute refetch
                // limit in CollectAdvData.
                equipts[i].InfoLoadedTimestamp = equipts[i].InfoLoadedTimestamp.AddHours(-1);
            }
        }

        /// <summary>
        /// Demo mode returns both demo units whatever their State or InfoLoaded.
        /// </summary>
        public void GetEquipments(out Equipment[] data)
        {
            // Return demo mode equipment?
            if (IsInDemoMode)
            {
                data = new Equipment[] { _demoUnit1, _demoUnit2 };
                return;
            }

            // Run this code synchronious to avoid null exception
            lock (equipts)
            {
                // Only include items with 'real' information
                var dataIn = new List<Equipment>();
                // Runs under the same lock CollectAdvData takes when adding, so it cannot add an
                // entry while the list is enumerated; the caller gets an array snapshot.
                foreach (Equipment eq in equipts)
                {
                    if (eq.InfoLoaded && eq.State != EquipmentState.None)
                        dataIn.Add(eq);
                }

                // Copy to output
                data = dataIn.ToArray();
            }
        }

        // Waits for the equipment to respond to state change
        private void AwaitStatusChange(object param)
        {
            EquipmentResponse response = EquipmentResponse.NoResponse;
            AwaitStatusData data = param as AwaitStatusData;
            if (data == null)
                return;

            // Up to 100 polls 200 ms apart, about 20 seconds, stopping once response leaves
            // NoResponse; in demo mode Ok comes at the eleventh pass, after about two seconds.
            for (int i = 0; i < 10 * 10 && response == EquipmentResponse.NoResponse; i++)
            {
                if (IsInDemoMode == true && i >= 10)
                {
                    response = EquipmentResponse.Ok;
                    break;
                }

                // State is refreshed by CollectAdvData from advertisements; a RequestState outside
                // these three matches no case, so the loop runs to its timeout.
                switch (data.eq.RequestState)
                {
                    case EquipmentState.AwaitingReserv:
                        if (data.eq.State == EquipmentState.Reserved)
                            response = EquipmentResponse.Ok;
                        break;

                    case EquipmentState.AwaitingStart:
                        if (data.eq.State == EquipmentState.Active)
                            response = EquipmentResponse.Ok;
                        break;

                    case EquipmentState.AwaitingIdle:
                        if (data.eq.State == EquipmentState.Idle)
                            response = EquipmentResponse.Ok;
                        break;
                }
                Thread.Sleep(200);
            }
            // The advertisement is cleared on success and timeout alike, before the callback sees
            // the result.
            BLEManager.Inst.SetAdvData(null);

            // Invoke call back if defined
            if (data.callback != null)
                data.callback(data.eq, response);
        }
    }
}
