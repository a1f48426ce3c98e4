/*
 * Android entry activity. OnCreate sets up the popup plugin and Xamarin.Forms, registers the
 * platform locale and message services in TinyIoC, creates the BLE manager once per process,
 * registers MobilePay, and then loads the shared App. These steps run before LoadApplication, so
 * the shared code can resolve the services from the start. Activity results for the MobilePay
 * request code go to its SDK, and the back button defers to the top page when that page asks for
 * it.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using DK.Zenbenix.Sdk;
using GarlaDor.Message;
using GarlaDor.Payment;
using TinyIoC;
using Xamarin.Forms.Platform.Android;

namespace GarlaDor
{
    [Activity(Label = "GarlaDor", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        private MobilePayPaymentManagerAndroid _mobilePay;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Rg.Plugins.Popup.Popup.Init(this);
            Xamarin.Forms.Forms.Init(this, bundle);
            // The locale is registered and applied before LoadApplication, so the App starts with
            // the chosen language.
            TinyIoCContainer.Current.Register<Locale>(new AndroidLocale());
            TinyIoCContainer.Current.Resolve<Locale>().ApplyLocale();
            TinyIoCContainer.Current.Register<IMessage>(new MessageAndroid());
            // One BLEManager per process: an activity created again (the app relaunched) keeps the one that
            // scans, advertises and counts the sessions the equipment list was seen in.
            if (BLE.BLEManager.Inst == null)
                BLEManagerDroid.Init(this);
            _mobilePay = new MobilePayPaymentManagerAndroid(this);
            PaymentProxy.AddPaymentManager(PaymentProvider.MobilePay, _mobilePay);

            LoadApplication(new App());
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Only MobilePay results are routed on; the manager instance is passed as the SDK's
            // result handler.
            if (requestCode == MobilePayPaymentManagerAndroid.MOBILEPAY_PAYMENT_REQUEST_CODE)
            {
                ZenbeNix.Instance.HandleResult((int)resultCode, data, _mobilePay);
            }
        }

        // Pages that set EnableBackButtonOverride handle the back button themselves.
        public override void OnBackPressed()
        {
            // Only the top page of the stack is checked. A page with the override set and no
            // action swallows the back press.
            if (Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is CustomContentPage page && page.EnableBackButtonOverride)
            {
                page.CustomBackButtonAction?.Invoke();
            }
            else
            {
                base.OnBackPressed();
            }
        }
    }
}
