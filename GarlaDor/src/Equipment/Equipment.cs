/*
 * Holds one machine's settings, loaded from backend JSON, and its live BLE state, and builds and
 * reads the binary frames exchanged with it. ParseProperties fills identity, images, prices,
 * merchant ids and opening hours, calls ParseConfig for the pulse timings, and stores a
 * server-time offset that EquipmentOpen later adds to device uptime. Each request builder puts the
 * MAC address, a command and an argument into one fixed frame together with Key1 and Key2. Each
 * parsed reply replaces both keys, so the keys returned by one reply travel in the next request.
 * Connect sends a status request over the link and checks the reply's magic word; SetCommand and
 * FirmwareUpdateImage use the same Guid.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Xamarin.Forms;
using Android.OS;
using System.Json;
using GarlaDor.BLE;

namespace GarlaDor.Equipment
{
    //
    // Defines a class to hold Information and to access the equipment
    //
    public class Equipment
    {
        //
        // Magic word that marks the beginning of a BLE advertisment command packet
        //
        public static readonly uint AdvPkgLen = 28u;
        public static readonly uint AdvPkgMagic = 0x9A7B5C3D;
        /// <summary>
        /// Every request builder stamps AdvPkgMagicNew, and Connect accepts a reply only when its
        /// first four bytes equal this value.
        /// </summary>
        public static readonly uint AdvPkgMagicNew = 0x9A7B5C3E;

        //
        // Constructor that sets default values
        //
        public Equipment()
        {
            Name = "Unknown Machine";
            Price = 0;
            InfoLoaded = false;
            // These defaults hold until ParseProperties runs; PulseHighTime and PulseLowTime keep
            // 20 and 10 unless the config string carries PLSH or PLSL.
            InfoLoadedTimestamp = DateTime.Now;
            Currency = "DKK";
            MerchantId = "APPDK0000000000";
            PulseHighTime = 20;
            PulseLowTime = 10;
            UnitPulseCount = 1;
            PulseOpenHatchTime = 0;
            EquipmentCount = 0;
        }

        //
        // A list of picutres to be used in this application
        //
        private Int32 _rssi = 50;
        /// <summary>
        /// The request builders read this field directly rather than through RealMAC, so it must
        /// not be null when a request is built.
        /// </summary>
        private BLEAddress _realMAC = new BLEAddress("000000000000");
        private EquipmentState _state = EquipmentState.Idle;
        /// <summary>
        /// All four images start from the same embedded resource; ParseProperties replaces them
        /// only when the JSON gives usable URLs.
        /// </summary>
        private ImageSource _img = ImageSource.FromResource("GarlaDor.Images.Machine.jpg", typeof(Equipment));
        private ImageSource _imgDisabled = ImageSource.FromResource("GarlaDor.Images.Machine.jpg", typeof(Equipment));
        private ImageSource _imgOccupied = ImageSource.FromResource("GarlaDor.Images.Machine.jpg", typeof(Equipment));
        private ImageSource _imgClosed = ImageSource.FromResource("GarlaDor.Images.Machine.jpg", typeof(Equipment));

        public ImageSource ImageLittle { get { return _img; } set { _img = value; } }
        public ImageSource ImageDisabledLittle { get { return _imgDisabled; } set { _imgDisabled = value; } }
        public ImageSource ImageOccupiedLittle { get { return _imgOccupied; } set { _imgOccupied = value; } }
        public ImageSource ImageClosedLittle { get { return _imgClosed; } set { _imgClosed = value; } }

        //
        // Public availbable information
        //
        public bool InfoLoaded { get; set; }
        public bool Connectable { get; set; }
        public DateTime InfoLoadedTimestamp { get; set; }
        public int Id { get; set; }
        public int ClusterId { get; set; }
        public EquipmentType Type { get; set; }
        public int PulseHighTime { get; private set; }
        public int PulseLowTime { get; private set; }
        public int UnitPulseCount { get; private set; }
        public int PulseOpenHatchTime { get; private set; }
        public EquipmentStatus Status{ get; set;}
        public decimal Fee { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Price { get; set; }
        public string PriceList { get; set; }
        public int PaymentMethod { get; set; }
        public string OwnerName { get; set; }
        public string Currency { get; set; }
        public string MerchantId { get; set; }
        public string PayPalMerchantId { get; set; }
        public string MobilePayMerchantId { get; set; }
        public string CreditMerchantId { get; set; }
        public string YourPayMerchantId { get; set; }
        public string PayLikeMerchantId { get; set; }
        public string PayLikeApiKey { get; set; }
        public string PayLikePublicKey { get; set; }
        public string[] CreditChargeList { get; private set; }
        public decimal EquipmentCount { get; set; }
        public string OpeningTime { get; private set; }
        public string ClosingTime { get; private set; }
        public double ServerTimeOffset { get; private set; }

        //
        // Volatile values set when advertising package is scanned
        //
        public Guid Guid { get; set; }
        public UInt32 LastSessionNo { get; set; } // Needed to determine BLE availability
        public Int32 Rssi
        {
            get
            {
                return _rssi;
            }
            set
            {
                _rssi = value;
            }
        }

        public String Name { get; set; }
        public String Description { get; set; }
        public BLEAddress RealMAC
        {
            get
            {
                // A null address is replaced by a new default BLEAddress on each read; the stored
                // field stays null.
                if (_realMAC != null)
                    return _realMAC;
                else
                    return new BLEAddress();
            }
            set
            {
                _realMAC = value;
            }
        }
        public EquipmentState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        public Boolean Reservable
        {
            get
            {
                // Only the Idle state counts as reservable; every Awaiting*, Reserved, Active or
                // Service state returns false.
                if (_state == EquipmentState.Idle)
                    return true;
                else
                    return false;
            }
        }

        public bool EquipmentOpen
        {
            get
            {
                // Extract current server time
                double uptime = SystemClock.UptimeMillis() / 1000;
                // The integer division keeps whole seconds of uptime. Adding the offset from
                // ParseProperties gives the server's local time, and modulo 86400 turns it into
                // seconds since midnight.
                double servertime = (ServerTimeOffset + uptime) % 86400;

                // TimeSpan.Parse turns "08:00" into 28800 seconds. OpeningTime and ClosingTime
                // must already be set by ParseProperties, because parsing null throws. Example for
                // the overnight branch: opening 20:00 (72000) and closing 10:00 (36000). A server
                // time of 01:00 (3600) is below 36000, so the machine is open; 12:00 (43200) fails
                // both tests, so it is closed.
                double OpeningSeconds = TimeSpan.Parse(OpeningTime).TotalSeconds;
                double ClosingSeconds = TimeSpan.Parse(ClosingTime).TotalSeconds;

                if (OpeningSeconds == ClosingSeconds) // 24/7
                    return true;
                else
                    if (OpeningSeconds < ClosingSeconds && servertime >= OpeningSeconds && servertime < ClosingSeconds) // OpeningTime 08:00 and ClosingTime 18:00
                    return true;
                else
                    if (OpeningSeconds > ClosingSeconds &&
                      (servertime < ClosingSeconds || servertime >= OpeningSeconds)) // OpeningTime 20:00 and ClosingTime 10:00
                    return true;

                return false;
            }
        }
        public EquipmentState RequestState { get; set; }
        /// <summary>
        /// Both keys are copied into every request and overwritten by every parsed response, so
        /// each exchange must use the pair returned by the previous one.
        /// </summary>
        public UInt64 Key1 { get; set; }
        public UInt64 Key2 { get; set; }

        // This Json structure should reflect what is stored in the database
        public bool ParseProperties(string config)
        {
            // Only the first element of the "equipments" array is read. The method returns false
            // only when that array is empty. A missing key among the unguarded ones makes the
            // JsonObject indexer throw instead.
            JsonValue obj = JsonObject.Parse(config);

            if (obj["equipments"].Count < 1)
                return false;

            this.Id = (int)obj["equipments"][0]["Id"];
            this.ClusterId = (int)obj["equipments"][0]["ClusterId"];
            this.Type = (EquipmentType)((int)obj["equipments"][0]["Type"]);
            this.Status = (EquipmentStatus)((int)obj["equipments"][0]["Status"]);
            this.Name = (string)obj["equipments"][0]["Name"];
            this.Description = (string)obj["equipments"][0]["Description"];

            // Images
            string imageUrl = (string)obj["equipments"][0]["Image"];
            // The main image changes only when the URL is non-empty and a well-formed absolute
            // URI; otherwise the embedded resource stays.
            if (string.IsNullOrEmpty(imageUrl) == false && Uri.IsWellFormedUriString(imageUrl, UriKind.Absolute))
                this.ImageLittle = ImageSource.FromUri(new Uri(imageUrl));

            // An empty or missing URL falls back to the main image as already resolved above. A
            // non-empty URL that is not a valid absolute URI leaves the previous image in place.
            // The same rule repeats for the occupied and closed images.
            imageUrl = (string)obj["equipments"][0]["ImageDisabled"];
            if (string.IsNullOrEmpty(imageUrl) == false)
            {
                if (Uri.IsWellFormedUriString(imageUrl, UriKind.Absolute))
                    this.ImageDisabledLittle = ImageSource.FromUri(new Uri(imageUrl));
            }
            else
                this.ImageDisabledLittle = this.ImageLittle;

            imageUrl = (string)obj["equipments"][0]["ImageOccupied"];
            if (string.IsNullOrEmpty(imageUrl) == false)
            {
                if (Uri.IsWellFormedUriString(imageUrl, UriKind.Absolute))
                    this.ImageOccupiedLittle = ImageSource.FromUri(new Uri(imageUrl));
            }
            else
                this.ImageOccupiedLittle = this.ImageLittle;

            imageUrl = (string)obj["equipments"][0]["ImageClosed"];
            if (string.IsNullOrEmpty(imageUrl) == false)
            {
                if (Uri.IsWellFormedUriString(imageUrl, UriKind.Absolute))
                    this.ImageClosedLittle = ImageSource.FromUri(new Uri(imageUrl));
            }
            else
                this.ImageClosedLittle = this.ImageLittle;

            this.PaymentMethod = (int)obj["equipments"][0]["PaymentMethod"];
            // The Config string must be present, because ParseConfig splits it without a null
            // check; it runs before Price is set, but the pulse values do not depend on the price.
            this.ParseConfig((string)obj["equipments"][0]["Config"]);
            // The price arrives as a float, and new decimal(float) keeps at most seven significant
            // digits, so 12.5 stays 12.5.
            decimal price = new decimal((float)obj["equipments"][0]["Price"]);
            this.PriceList = (string)obj["equipments"][0]["PriceList"];
            this.Price = price;
            // UnitPrice starts equal to Price. The repeat count in GetClickMultiRequest and
            // ClickOnceTime is Price/UnitPrice truncated, which is 1 right after parsing.
            this.UnitPrice = this.Price;

            this.OwnerName = (string)obj["equipments"][0]["OwnerName"];
            this.Currency = (string)obj["equipments"][0]["Currency"];
            this.MerchantId = (string)obj["equipments"][0]["MerchantId"];
            this.MobilePayMerchantId = (string)obj["equipments"][0]["MobilePayMerchantId"];
            this.PayPalMerchantId = (string)obj["equipments"][0]["PayPalMerchantId"];
            this.CreditMerchantId = (string)obj["equipments"][0]["CreditMerchantId"];
            // These keys are optional and guarded with ContainsKey. Their JSON names differ from
            // the properties they fill (for example "YourpayMerchantId" and "PayLikeAppKey"), so a
            // rename must change both sides.
            if (obj["equipments"][0].ContainsKey("YourpayMerchantId") == true)
                this.YourPayMerchantId = (string)obj["equipments"][0]["YourpayMerchantId"];
            if (obj["equipments"][0].ContainsKey("PayLikeMerchantId") == true)
                this.PayLikeMerchantId = (string)obj["equipments"][0]["PayLikeMerchantId"];
            if (obj["equipments"][0].ContainsKey("PayLikeAppKey") == true)
                this.PayLikeApiKey = (string)obj["equipments"][0]["PayLikeAppKey"];
            if (obj["equipments"][0].ContainsKey("PayLikeMerchantKey") == true)
                this.PayLikePublicKey = (string)obj["equipments"][0]["PayLikeMerchantKey"];

            this.EquipmentCount = new decimal((float)obj["equipments"][0]["EquipmentCount"]);
            this.OpeningTime = (string)obj["equipments"][0]["OpeningTime"];
            this.ClosingTime = (string)obj["equipments"][0]["ClosingTime"];
            double serverTimeUtc = (double)obj["equipments"][0]["ServerTimeUtc"];
            double serverTimeUtcOffset = (double)obj["equipments"][0]["ServerTimeUtcOffset"];
            double uptime = SystemClock.UptimeMillis() / 1000;
            // The stored offset is server time minus current uptime, so adding a later uptime
            // yields the current server time. Example: UTC 36000 plus offset 3600, with uptime
            // 1000, stores 38600; 500 s later the uptime of 1500 gives 40100, which is 11:08:20.
            this.ServerTimeOffset = serverTimeUtc + serverTimeUtcOffset - uptime;
            return true;
        }

        /// <summary>
        /// Entries are split on ';' and then on the first '=' only, so a value may itself contain
        /// '='. Entries with no key or no '=' are skipped, unknown keys are ignored, and a later
        /// duplicate overrides an earlier one. A value that fails Int32.Parse is swallowed and
        /// leaves the old value. Example: "PLSH=30;PLSL=x;CLKC=2" sets PulseHighTime to 30, keeps
        /// PulseLowTime, and sets UnitPulseCount to 2.
        /// </summary>
        public void ParseConfig(string config)
        {
            // PLSH=20;PLOH=1
            foreach (string str in config.Split(';'))
            {
                int pos = str.IndexOf('=');
                if (pos > 0)
                {
                    string key = str.Substring(0, pos);
                    string val = str.Substring(pos + 1);
                    try
                    {
                        switch (key)
                        {
                            case "PLSH":
                                this.PulseHighTime = Int32.Parse(val);
                                break;
                            case "PLSL":
                                this.PulseLowTime = Int32.Parse(val);
                                break;
                            case "CRCL":
                                // CRCL holds a comma-separated list that is stored as split
                                // strings, with no numeric parsing.
                                this.CreditChargeList = val.Split(',');
                                break;
                            case "CLKC":
                                this.UnitPulseCount = Int32.Parse(val);
                                break;
                            case "PLOH":
                                this.PulseOpenHatchTime = Int32.Parse(val);
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception) { }
                }

            }
        }
        //
        // Wrappers for serializing and deserializing data
        //
        private byte[] getBytes(Request req)
        {
            // BinaryWriter writes little-endian in field order: magic 4, Dst 8, Key1 8, Cmd 4,
            // iVal 4 and Key2 8, for a 36-byte frame. The order must match what the equipment
            // expects. The UInt32 casts keep the bit pattern of negative values.
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);

            bw.Write(req.Magic);
            bw.Write(req.Dst);
            bw.Write(req.Key1);
            bw.Write((UInt32)req.Cmd);
            bw.Write((UInt32)req.iVal);
            bw.Write(req.Key2);

            return ms.ToArray();
        }

        private Response fromBytes(byte[] arr)
        {
            // Reads a 32-byte reply in the same little-endian order; a shorter array throws
            // EndOfStreamException. The Magic field is stored but not checked here.
            var resp = new Response();
            var br = new BinaryReader(new MemoryStream(arr));

            resp.Magic = br.ReadUInt32();
            resp.Src = br.ReadUInt64();
            resp.Key1 = br.ReadUInt64();
            resp.Sts = (EquipmentState)br.ReadUInt32();
            resp.Key2 = br.ReadUInt64();
            return resp;
        }

        public byte[] GetStatusRequest()
        {
            var r = new Request();
            // The address bytes fill the start of a zeroed 8-byte buffer, and the remaining bytes
            // stay 0 before it is read as one UInt64.
            byte[] destAddr = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            _realMAC.ToBytes().CopyTo(destAddr, 0);

            r.Magic = AdvPkgMagicNew;
            r.Dst = BitConverter.ToUInt64(destAddr, 0);
            r.Cmd = EquipmentCommand.GetStatus;
            r.iVal = 0;
            r.Key1 = this.Key1;
            r.Key2 = this.Key2;

            return getBytes(r);
        }

        public byte[] GetClickOnceRequest()
        {
            var r = new Request();
            byte[] destAddr = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            _realMAC.ToBytes().CopyTo(destAddr, 0);

            r.Magic = AdvPkgMagicNew;
            r.Dst = BitConverter.ToUInt64(destAddr, 0);
            // Types not listed here leave Cmd at its default, the first member Idle, and iVal at
            // 0.
            switch (Type)
            {
                case EquipmentType.ClickOnce:
                    r.Cmd = EquipmentCommand.ClickOnce;
                    r.iVal = PulseHighTime;
                    break;

                case EquipmentType.ClickOnceTime:
                    r.Cmd = EquipmentCommand.ClickOnce;
                    // The price ratio is a decimal division truncated to int. Example:
                    // PulseHighTime 20, Price 25, UnitPrice 10 gives 20*2 = 40. A UnitPrice of 0
                    // throws DivideByZeroException.
                    r.iVal = PulseHighTime * (int)(Price / UnitPrice);
                    break;

                case EquipmentType.Feedback:
                    r.Cmd = EquipmentCommand.ClickFeedback;
                    r.iVal = PulseHighTime;
                    break;
            }
            r.Key1 = this.Key1;
            r.Key2 = this.Key2;

            return getBytes(r);
        }

        public byte[] GetClickMultiRequest()
        {
            var r = new Request();
            byte[] destAddr = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            _realMAC.ToBytes().CopyTo(destAddr, 0);

            r.Magic = AdvPkgMagicNew;
            r.Dst = BitConverter.ToUInt64(destAddr, 0);
            r.Cmd = EquipmentCommand.ClickMulti;
            // Count goes in bits 0-7, high time in bits 8-15 and low time in bits 16-23. Example:
            // Price 30, UnitPrice 10, UnitPulseCount 2 gives 6. PLSH 20 and PLSL 10 then give
            // 0x0A1406. Counts above 255 are not masked and overlap the high-time bits.
            r.iVal = (int)(Price / UnitPrice) * UnitPulseCount;
            r.iVal |= (PulseHighTime & 0xFF) << 8;
            r.iVal |= (PulseLowTime & 0xFF) << 16;
            r.Key1 = this.Key1;
            r.Key2 = this.Key2;

            return getBytes(r);
        }

        public byte[] GetSendMoneyRequest()
        {
            Request r = new Request();
            byte[] destAddr = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            _realMAC.ToBytes().CopyTo(destAddr, 0);

            r.Magic = AdvPkgMagicNew;
            r.Dst = BitConverter.ToUInt64(destAddr, 0);

            if (Type == EquipmentType.PayMoney)
                r.Cmd = EquipmentCommand.PayMoney;
            else
                r.Cmd = EquipmentCommand.PayWithCoins;

            // The amount is sent in hundredths, and the int conversion truncates toward zero:
            // 12.50 becomes 1250 and 12.345 becomes 1234. Every type other than PayMoney uses the
            // coin command.
            r.iVal = (int)(this.Price * 100);
            r.Key1 = this.Key1;
            r.Key2 = this.Key2;

            return getBytes(r);
        }

        public byte[] UnlockEquipmentRequest()
        {
            var r = new Request();
            byte[] destAddr = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            _realMAC.ToBytes().CopyTo(destAddr, 0);

            r.Magic = AdvPkgMagicNew;
            r.Dst = BitConverter.ToUInt64(destAddr, 0);
            // The hatch is opened with the single-pulse command, using the PLOH time, which is 0
            // unless the config sets it.
            r.Cmd = EquipmentCommand.ClickOnce;
            r.iVal = PulseOpenHatchTime;
            r.Key1 = this.Key1;
            r.Key2 = this.Key2;

            return getBytes(r);
        }

        public byte[] GetServiceRequest(UInt32 cmd, UInt32 data)
        {
            var r = new Request();
            byte[] destAddr = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            _realMAC.ToBytes().CopyTo(destAddr, 0);

            r.Magic = AdvPkgMagicNew;
            r.Dst = BitConverter.ToUInt64(destAddr, 0);
            // The raw number is cast to EquipmentCommand, so it follows the enum's positional
            // values. For WRITE the caller packs the data itself, as code << 24 | value.
            r.Cmd = (EquipmentCommand)cmd;
            r.iVal = (Int32)data;
            r.Key1 = this.Key1;
            r.Key2 = this.Key2;

            return getBytes(r);
        }

        public void ParseStatusResponse(byte[] inBuff)
        {
            // The magic word is not checked here; Connect does that before calling this method.
            var r = fromBytes(inBuff);
            this.State = r.Sts;
            this.Key1 = r.Key1;
            this.Key2 = r.Key2;
        }

        public int ParseServiceResponse(byte[] inBuff)
        {
            var r = fromBytes(inBuff);
            // Only the keys are updated. The reply's state word is returned as a number as the
            // service result, and State is left unchanged.
            EquipmentState equipmentState = r.Sts;
            this.Key1 = r.Key1;
            this.Key2 = r.Key2;
            return (int)equipmentState;
        }

        //
        // Service access: connect and check that the firmware speaks this protocol
        //
        public async Task<EquipmentProtocol.CONNECT_RESULT> Connect()
        {
            // The order matters: the link must exist before the status exchange, and the status
            // reply supplies the keys that later requests use.
            if (!await EquipmentManager.Inst.EstablishConnection(this))
                return EquipmentProtocol.CONNECT_RESULT.NOT_FOUND;

            var response = await BLEManager.Inst.SendReceive(Guid, GetStatusRequest());
            // BitConverter reads in the device's byte order and needs at least four bytes. A null
            // reply and a wrong magic word both report incompatible firmware.
            if (response == null || BitConverter.ToUInt32(response, 0) != AdvPkgMagicNew)
                return EquipmentProtocol.CONNECT_RESULT.INCOMPAT_FW;

            ParseStatusResponse(response);
            return EquipmentProtocol.CONNECT_RESULT.SUCCESS;
        }

        // The equipment's reply number, 0 when there is no connection or no reply
        public async Task<uint> SetCommand(EquipmentCommand cmd, uint value)
        {
            var response = await BLEManager.Inst.SendReceive(Guid, GetServiceRequest((uint)cmd, value));
            // A missing reply and a reply whose state word is 0 both return 0, so a caller cannot
            // tell them apart from the value alone.
            return response == null ? 0 : (uint)ParseServiceResponse(response);
        }

        // Sends a downloaded image; progress is reported on the main thread
        public async Task<bool> FirmwareUpdateImage(OADImage.TmpFile file, bool imgA, Action<BLEGattClient.ProgInfo> progress)
        {
            Action<BLEGattClient.ProgInfo> report = pi => Device.BeginInvokeOnMainThread(() => progress(pi));
            // The client is looked up by the Guid that Connect used. Without it, the error goes
            // through the same main-thread report path and no file is read.
            var client = BLEManager.Inst.GattClient(Guid);
            if (client == null)
            {
                report(new BLEGattClient.ProgInfo { Message1 = "Update failed", Message2 = "The device is not connected.", ErrorCode = (uint)BLEGattClient.ProgInfo.STATUS.ERR_CONNECTION });
                return false;
            }
            // The whole image file is read into memory before programming, and the result of
            // ProgramImage is returned as is.
            return await client.ProgramImage(File.ReadAllBytes(file.Path), imgA, report);
        }
    }
}
