namespace GarlaDor {
    using System.Reflection;
    
    
    /// <summary>
    ///   En klasse til lokaliseret streng, der osv.
    /// </summary>
    // Denne klasse blev automatisk oprettet af StronglyTypedResourceBuilder
    // af et ressourcevalidator såsom ResGen eller Visual Studio.
    // For at tilføje eller fjerne et medlem skal du redigere din .ResX-fil og derefter omlægge ressourcevaliderings-
    // projektet eller tilslutning af ressourcen for at få denne klasse for at regenerere,
    // i stedet for at redigere den offentlige klasses filen direkte.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        /// <summary>
        ///   Returnerer den cachelagre ResourceManager-instans, der bruges af denne klasse.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GarlaDor.Resources.AppResources", typeof(AppResources).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Tilsidesætter den aktuelle trådens CurrentUICulture-egenskab for alle
        ///   ressource-opslag ved hjælp af denne stærkt indtastede ressourceklasse.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AvailableDevices {
            get {
                return ResourceManager.GetString("AvailableDevices", resourceCulture);
            }
        }
        
        internal static string BLENotSupporterError {
            get {
                return ResourceManager.GetString("BLENotSupporterError", resourceCulture);
            }
        }
        
        internal static string BluetoothStatus {
            get {
                return ResourceManager.GetString("BluetoothStatus", resourceCulture);
            }
        }
        
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        internal static string CmdSentSuccessfully {
            get {
                return ResourceManager.GetString("CmdSentSuccessfully", resourceCulture);
            }
        }
        
        internal static string Continue {
            get {
                return ResourceManager.GetString("Continue", resourceCulture);
            }
        }
        
        internal static string CouldntReserveEq {
            get {
                return ResourceManager.GetString("CouldntReserveEq", resourceCulture);
            }
        }
        
        internal static string DEMO {
            get {
                return ResourceManager.GetString("DEMO", resourceCulture);
            }
        }
        
        internal static string DeviceAddr {
            get {
                return ResourceManager.GetString("DeviceAddr", resourceCulture);
            }
        }
        
        internal static string DeviceName {
            get {
                return ResourceManager.GetString("DeviceName", resourceCulture);
            }
        }
        
        internal static string DeviceStatus {
            get {
                return ResourceManager.GetString("DeviceStatus", resourceCulture);
            }
        }
        
        internal static string Enabled {
            get {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string NotEnabled {
            get {
                return ResourceManager.GetString("NotEnabled", resourceCulture);
            }
        }
        
        internal static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        internal static string PaymentCancelled {
            get {
                return ResourceManager.GetString("PaymentCancelled", resourceCulture);
            }
        }
        
        internal static string PaymentError {
            get {
                return ResourceManager.GetString("PaymentError", resourceCulture);
            }
        }
        
        internal static string PayToPlay {
            get {
                return ResourceManager.GetString("BRILETRO pay", resourceCulture);
            }
        }
        
        internal static string PlsInstallMobilePay {
            get {
                return ResourceManager.GetString("PlsInstallMobilePay", resourceCulture);
            }
        }
        
        internal static string Price {
            get {
                return ResourceManager.GetString("Price", resourceCulture);
            }
        }
        
        internal static string RequestNotSatisfied {
            get {
                return ResourceManager.GetString("RequestNotSatisfied", resourceCulture);
            }
        }
        
        internal static string Success {
            get {
                return ResourceManager.GetString("Success", resourceCulture);
            }
        }
        
        internal static string EnsureBLEEnabled {
            get {
                return ResourceManager.GetString("EnsureBLEEnabled", resourceCulture);
            }
        }
        
        internal static string DeviceIsNotAvailable {
            get {
                return ResourceManager.GetString("DeviceIsNotAvailable", resourceCulture);
            }
        }
        
        internal static string NoInternetConn {
            get {
                return ResourceManager.GetString("NoInternetConn", resourceCulture);
            }
        }
        
        internal static string DeviceNotSupported {
            get {
                return ResourceManager.GetString("DeviceNotSupported", resourceCulture);
            }
        }
        
        internal static string HowToPay {
            get {
                return ResourceManager.GetString("HowToPay", resourceCulture);
            }
        }
        
        internal static string GuideBeCloseToMachine {
            get {
                return ResourceManager.GetString("GuideBeCloseToMachine", resourceCulture);
            }
        }
        
        internal static string ScanningForEquipment {
            get {
                return ResourceManager.GetString("ScanningForEquipment", resourceCulture);
            }
        }
        
        internal static string EquipmentBusy {
            get {
                return ResourceManager.GetString("EquipmentBusy", resourceCulture);
            }
        }
    }
}
