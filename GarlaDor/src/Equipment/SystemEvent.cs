/*
 * Builds a JSON-ready event record about this device for reporting errors, info and debug
 * messages. Callers create one only through the three static factories, which differ only in the
 * severity they set. The constructor stamps the current time, device identity and app version, and
 * the factory adds the event code, message, order id and equipment id.
 */
using System;

namespace GarlaDor.Equipment
{
    internal class SystemEvent
    {
        /// <summary>
        /// The integer constants are the codes callers pass as EventId, and the attribute tells
        /// Newtonsoft.Json to skip them.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int ConnToEqFailed = 16;
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int CreditPayin = 6000;
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int CreditPayout = 6001;
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int TransactionRegister = 6002;

        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int PaymentInit = 6003;
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int PaymentComplete = 6004;
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int PaymentFailure = 6005;
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int StartEquipmentSent = 6006;
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int StartEquipmentOk = 6007;
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int StartEquipmentFailure = 6008;

        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int PayLikeEvent = 9000;
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int MobilePayEvent = 9001;
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int ExceptionEvent = 9002;
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public const int PayPalEvent = 9003;

        public SystemEventType EventType { get; set; }
        public int Timestamp { get; set; }
        public string DeviceId { get; set; }
        public string DeviceInfo { get; set; }
        public int EventId { get; set; }
        public string EventDetails { get; set; }
        public string AppInfo { get; set; }
        public string OrderId { get; set; }
        public int EquipmentId { get; set; }
        /// <summary>
        /// The constructor is private, so every instance comes from a factory with its device and
        /// app fields already set.
        /// </summary>
        private SystemEvent()
        {
            // This is whole seconds since 1970-01-01 UTC; the cast drops the fraction, so
            // 1000000.9 seconds becomes 1000000.
            Timestamp = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            DeviceId = Plugin.DeviceInfo.CrossDeviceInfo.Current.Id;
            // This gives "Manufacturer Model Platform-Version", with spaces between the first
            // three parts and a hyphen before the OS version string.
            DeviceInfo = $"{Xamarin.Essentials.DeviceInfo.Manufacturer} {Xamarin.Essentials.DeviceInfo.Model} {Xamarin.Essentials.DeviceInfo.Platform}-{(Xamarin.Essentials.DeviceInfo.VersionString)}";
            AppInfo = "ver: " + global::Version.Plugin.CrossVersion.Current.Version;
        }

        /// <summary>
        /// When no order or equipment applies, OrderId is "" and EquipmentId is 0.
        /// </summary>
        public static SystemEvent Error(int id, string message, string orderId = "", int eqId = 0)
        {
            return new SystemEvent()
            {
                EventId = id,
                EventType = SystemEventType.Error,
                EventDetails = message,
                OrderId = orderId,
                EquipmentId = eqId
            };
        }

        /// <summary>
        /// This matches Error except that the severity is Info.
        /// </summary>
        public static SystemEvent Info(int id, string message, string orderId = "", int eqId = 0)
        {
            return new SystemEvent()
            {
                EventId = id,
                EventType = SystemEventType.Info,
                EventDetails = message,
                OrderId = orderId,
                EquipmentId = eqId
            };
        }

        /// <summary>
        /// This matches Error except that the severity is Debug.
        /// </summary>
        public static SystemEvent Debug(int id, string message, string orderId = "", int eqId = 0)
        { 
            return new SystemEvent()
            {
                EventId = id,
                EventType = SystemEventType.Debug,
                EventDetails = message,
                OrderId = orderId,
                EquipmentId = eqId
            };
        }
    }
}
