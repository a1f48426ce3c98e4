/*
 * Xamarin.Forms application class that wires startup and lifecycle handling. The constructor
 * registers payment managers for three providers with PaymentProxy and sets a navigation page over
 * the equipment list as the root. OnStart initializes data security, BLE, equipment and a version
 * check. OnSleep and OnResume share _sleepTime to decide whether equipment is invalidated after a
 * long sleep.
 */
using System;
using GarlaDor.BLE;
using GarlaDor.Equipment;
using GarlaDor.Payment;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarlaDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// OnSleep overwrites this and OnResume measures the elapsed time against it.
        /// </summary>
        private DateTime _sleepTime = DateTime.Now;

        public App()
        {
            InitializeComponent();
            PaymentProxy.AddPaymentManager(PaymentProvider.Credit, new CreditPaymentManager());
            PaymentProxy.AddPaymentManager(PaymentProvider.CreditCard, new PayLikePayment(this));

            PaymentProxy.AddPaymentManager(PaymentProvider.PayPal, new PayPalPayments(this));

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            MainPage = new CustomNavigationPage(new EquipmentList());

            System.Net.ServicePointManager.DefaultConnectionLimit = 1000;
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        protected override void OnStart()
        {
            DataSecurity.Init();
            BLEManager.Inst.TryToEnableBle();
            EquipmentManager.Inst.Init();
            Version.CheckVersion();
        }

        protected override void OnSleep()
        {
            // Demo mode skips suspending, matching the skipped resume below.
            if (EquipmentManager.Inst.IsInDemoMode == false)
            {
                BLEManager.Inst.SuspendScanning();
            }
            _sleepTime = DateTime.Now;
        }

        protected override void OnResume()
        {
            BLEManager.Inst.TryToEnableBle();

            
            // The comparison is strict: a 2-minute or exactly 3-minute sleep keeps equipment,
            // while a 4-minute sleep invalidates it.
            if ((DateTime.Now - _sleepTime).TotalMinutes > 3)
            {
                EquipmentManager.Inst.InvalidateEquipments();
            }
            if (EquipmentManager.Inst.IsInDemoMode == false)
            {
                BLEManager.Inst.ResumeScanning();
            }
        }
    }
}
