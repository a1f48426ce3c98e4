/*
 * Shows a payment form inside a WebView and waits for it to finish. The form is a localized HTML
 * template whose placeholders are filled from the equipment and order. A timer polls the page's
 * getres() script every 500 ms. When the script reports that the form was closed, or returns an
 * error or a result, the timer stores a PayLikeResponse, stops itself and signals the wait handle.
 * ShowModal pushes the page, waits on that handle off the UI thread, then pops the page and
 * returns _dialogOk.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarlaDor.Equipment;
using System.Net;

namespace GarlaDor.Payment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PayLikePopup : CustomContentPage
    {
        /// <summary>
        /// Returned by ShowModal. It is false after a close or the back button, and true once the
        /// page has produced either an error or a result.
        /// </summary>
        bool _dialogOk = false;
        PayLikeResponse _payLikeResponse;
        System.Timers.Timer _resTimer;

        bool SizeAdjusted = false;

        Equipment.Equipment _eq;
        string _orderId;

        public delegate void ClosingDelegate();
        public event ClosingDelegate DialogClosing;
        Locale lang = TinyIoC.TinyIoCContainer.Current.Resolve<Locale>();

        /// <summary>
        /// Auto-reset, so each Set releases exactly one WaitOne. The back button, a close and a
        /// finished payment all signal it.
        /// </summary>
        EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);  // initial state false

        public PayLikePopup(Equipment.Equipment eq, string orderid)
        {
            InitializeComponent();

            _eq = eq;
            _orderId = orderid;

            if (EnableBackButtonOverride)
            {
                // Wakes ShowModal with _dialogOk false so it pops the page. PayLikeResponse keeps
                // whatever value it held before.
                this.CustomBackButtonAction = () =>
                {
                    GarlaDor.Equipment.BackendService.LogEvent(SystemEvent.Debug(SystemEvent.PayLikeEvent, "PayLikePopup CustomBackButtonAction", _orderId, _eq.Id));
                    _dialogOk = false;
                    waitHandle.Set();  // wake it up or open it up.
                };
            }

            var src = new HtmlWebViewSource();
            string content = lang.Native("PayLikePaymentPopup");
            content = content.Replace("###LOCALE", lang.CurrLang);
            content = content.Replace("###CURR", _eq.Currency);
            // The amount is passed in minor units with no decimals, e.g. a Price of 12.50 becomes
            // "1250".
            content = content.Replace("###AMOUNT", (_eq.Price * 100).ToString("F0"));
            content = content.Replace("###ORDERID", orderid);
            content = content.Replace("###MERCHID", _eq.PayLikePublicKey);
            content = content.Replace("###NAME", lang.Native("FirstName"));
            content = content.Replace("###RECURRING", "y");

            src.Html = content;
            webView.Source = src;

            if(Device.RuntimePlatform == "iOS")
            {
                cbSaveCard.SwitchOnColor = Color.FromHex("#8AC43F");
                cbSaveCard.SwitchOffColor = Color.FromHex("#E2E2E2");
                cbSaveCard.SwitchThumbColor = Color.LightGray;
            }
            else
            {
                cbSaveCard.SwitchOnColor = Color.FromHex("#309000");
                cbSaveCard.SwitchOffColor = Color.DarkGray;
                cbSaveCard.SwitchThumbColor = Color.LightGray;
            }
            

            // Enabling the timer here means polling begins as soon as the page is constructed, not
            // only once ShowModal calls Start.
            _resTimer = new System.Timers.Timer();
            _resTimer.Enabled = true;
            _resTimer.Interval = 500;
            _resTimer.Elapsed += _resTimer_Elapsed;
        }

        private async void _resTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread, but the WebView's JavaScript must be
            // evaluated on the main thread, so the work is marshalled there.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    string js = await webView.EvaluateJavaScriptAsync("getres()");

                    // If getres() returns something that isn't JSON, for example while the page is
                    // still loading, the exception is logged and the next tick simply tries again.
                    var result = System.Json.JsonValue.Parse(js);
                    // This close check runs before the general error/result check so that a closed
                    // form reports false rather than true.
                    if (result.ContainsKey("error") && (string)result["error"] == "closed")
                    {
                        _payLikeResponse = new PayLikeResponse(HttpStatusCode.BadRequest, result["error"].ToString(), _eq);
                        _resTimer.Stop();
                        _dialogOk = false;
                        waitHandle.Set();
                        return;
                    }

                    if (result.ContainsKey("error") && result.ContainsKey("result"))
                    {
                        // While both error and result are null the payment is still in progress,
                        // so the timer keeps polling. An error takes precedence over a result.
                        // Both set _dialogOk to true, so callers must read PayLikeResponse's
                        // status to tell success from failure.
                        if (result["error"] != null || result["result"] != null)
                        {
                            if (result["error"] != null)
                            {
                                _payLikeResponse = new PayLikeResponse(HttpStatusCode.BadRequest, result["error"].ToString(), _eq);
                            }
                            else
                            {
                                _payLikeResponse = new PayLikeResponse(HttpStatusCode.OK, result["result"].ToString(), _eq);
                            }

                            _resTimer.Stop();
                            _dialogOk = true;
                            waitHandle.Set();
                        }
                    }

                }
                catch (Exception ex)
                {
                    GarlaDor.Equipment.BackendService.LogEvent(SystemEvent.Debug(SystemEvent.ExceptionEvent, "PayLikePopup _resTimer_Elapsed: " + ex.Message, _orderId, _eq.Id));
                    Console.WriteLine(".....parse error..." + ex);
                }
            });
        }


        public PayLikeResponse PayLikeResponse { get { return _payLikeResponse; } }
        public bool SaveCard { get { return cbSaveCard.IsToggled; } }

        public async Task<bool> ShowModal(Xamarin.Forms.Application app)
        {
            await app.MainPage.Navigation.PushAsync(this);
            _resTimer.Start();

            // Blocks a pool thread rather than the UI thread, so the main-thread timer callbacks
            // can still run and call Set.
            await Task.Run(() => waitHandle.WaitOne());

            await Navigation.PopAsync();
            // Detaches the popped page from its navigation parent.
            Parent = null;

            _resTimer.Stop();

            return _dialogOk;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reset on every appearance so that a stale success from an earlier showing isn't
            // returned.
            _dialogOk = false;
        }



        void Handle_cbSaveCardChanged(object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            if(cbSaveCard.IsToggled)
            {
                lblSaveCardYesNo.Text = lang.Native("Yes");
            }
            else
            {
                lblSaveCardYesNo.Text = lang.Native("No");
            }
        }


        protected override void OnSizeAllocated(double Width, double Height)
        {
            base.OnSizeAllocated(Width, Height);

            // Only the first size allocation is checked, so a later resize never shows the layout
            // again.
            if (SizeAdjusted == false)
            {
                SizeAdjusted = true;

                // if its a IP5 without the power button view, remove the message
                if (Height < 600)
                {
                    layoutBluetooth.IsVisible = false;
                }
            }
        }
    }
}
