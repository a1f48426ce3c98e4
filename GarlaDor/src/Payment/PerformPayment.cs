/*
 * Runs one pay-and-start flow for a single piece of equipment. PayNowTask checks availability,
 * Bluetooth support, internet, Bluetooth state and, for connectable machines, the connection and
 * machine status. It then pays from the user's existing credit, or first buys credit and pays
 * afterwards. Payments are handed to PaymentProxy and finish in the PayNowResult or
 * BuyCreditResult callbacks, and the credit purchase path waits on the shared tcsCredit completion
 * source, which BuyCreditResult resolves. After a successful payment the machine is started, and
 * StartCommandResultCallback logs the outcome, gives the price back as credit on failure, closes
 * the connection and navigates back through the GoBack delegate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using GarlaDor.Equipment;
using GarlaDor.Resources;
using GarlaDor.BLE;
using System.Json;
using GarlaDor.Message;
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Extensions;
using Plugin.DeviceInfo;

namespace GarlaDor.Payment
{
    class PerformPayment : ContentPage
    {
        /// <summary>
        /// Resolved from the TinyIoC container when the page is created; every user-facing text in
        /// this class is looked up through its Native method.
        /// </summary>
        Locale lang = TinyIoC.TinyIoCContainer.Current.Resolve<Locale>();

        /// <summary>
        /// Its Eq property is the machine that is paid for, connected to and started, and it
        /// supplies the price, currency, cluster and merchant ids.
        /// </summary>
        private EquipmentViewModel _eq;
        private PaymentSelector selectedProvider;
        /// <summary>
        /// The user's credit balance for the machine's cluster. PayNowTask reads it to pick a
        /// branch, and DoPayment reads it again just before charging.
        /// </summary>
        private decimal _credit;
        /// <summary>
        /// Payment target for buying credit and for giving credit back. Its Price is the amount
        /// charged, negative when credit is returned, and its cluster, id, MAC and merchant fields
        /// are copied from _eq.Eq before each use.
        /// </summary>
        private Equipment.Equipment _creditEq = new Equipment.Equipment()
        {
            RealMAC = new GarlaDor.BLE.BLEAddress("FFFFFFFFFFFF")
        };
        /// <summary>
        /// Created just before a credit purchase starts and resolved by BuyCreditResult, true on
        /// success and false on cancel or error. PayNowTask sets it to null afterwards, so a later
        /// callback's null-conditional SetResult does nothing.
        /// </summary>
        private TaskCompletionSource<bool> tcsCredit;

        public delegate void GoBackCallback();
        private PerformPayment.GoBackCallback GoBack;

        /// <summary>
        /// Reports the busy overlay and its two message lines to the hosting page; every call in
        /// this class passes false for the last argument.
        /// </summary>
        public delegate void SetBusyCallback(bool busy, string msg1, string msg2,bool cancel);
        private PerformPayment.SetBusyCallback SetBusy;

        private ContentPage page;

        /// <summary>
        /// Only stores its arguments. Page becomes the parent of the modal selectors opened in
        /// BuyCreditNowTask, and SelectedProvider decides which purchase path runs when credit is
        /// too low.
        /// </summary>
        public PerformPayment(ContentPage Page, EquipmentViewModel eq, GoBackCallback GoBackMethod, SetBusyCallback SetBusyMethod, PaymentSelector SelectedProvider)
        {
            _eq = eq;
            GoBack = GoBackMethod;
            SetBusy = SetBusyMethod;
            selectedProvider = SelectedProvider;
            page = Page;
        }

        /// <summary>
        /// Returns true only when DoPayment has handed a payment to the provider; the outcome
        /// arrives later in PayNowResult. Every failed check, cancellation or busy machine returns
        /// false, and the checks run in a fixed order so the user sees the first problem only.
        /// </summary>
        public async Task<bool> PayNowTask()
        {
            // Credit is read before any check, so the branch decision below uses this value even
            // when the machine's status is refreshed later.
            _credit = await BackendService.GetCredit(_eq.Eq.ClusterId);

            //Check for no supported BLE in old devices or software mode of selected
            if (!EquipmentManager.Inst.IsEquipmentAvailable(_eq.Eq))
            {
                XFToast.LongMessage(lang.Native("DeviceIsNotAvailable"));
                return false;
            }

            // In demo mode, or for machines that are connected over GATT rather than started by
            // the phone's advertisement, a missing Bluetooth capability does not block payment.
            if (!EquipmentManager.Inst.IsInDemoMode && !_eq.Eq.Connectable && !BLEManager.Inst.IsCapable())
            {
                InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("DeviceNotSupported"));
                alert.ShowPopup();

                var properties = new Dictionary<string, string>{
                { "Model", CrossDeviceInfo.Current.Model },
                { "Platform", CrossDeviceInfo.Current.Platform.ToString() },
                { "OSVer", CrossDeviceInfo.Current.Version }};
                // Records the phone's model, platform and OS version whenever a phone without the
                // needed Bluetooth capability tries to pay.
                Analytics.TrackEvent("DevNotSupported", properties);
                
                return false;
            }
            
            //Check for capable internet connection first
            if (!BackendService.CheckInternetConnection())
            {
                InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("NoInternetConn"));
                alert.ShowPopup();
                return false;
            }
            //Check if Bluetooth is enabled
            if (!BLEManager.Inst.IsEnabled())
            {
                InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("BLENotSupporterError"));
                alert.ShowPopup();


                return false;
            }

            // Connectable machines are connected and their status read here, so State and
            // EquipmentOpen are current when the branch below is chosen. Other machines use the
            // state already held in _eq.Eq.
            if (_eq.Eq.Connectable)
            {
                if (!await EquipmentManager.Inst.EstablishConnection(_eq.Eq))
                {
                    BackendService.LogEvent(SystemEvent.Error(SystemEvent.ConnToEqFailed, "Could Not Connect", "", _eq.Eq.Id));
                    InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("CouldNotConnect"));
                    alert.ShowPopup();
                    return false;
                }
                // The busy overlay goes on only after the connection succeeds, so the connect
                // failure above returns without touching it.
                SetBusy?.Invoke(true, "", "", false);
                // A failed status read closes the connection and returns false; the caller clears
                // the busy state.
                if (!await EquipmentManager.Inst.UpdateEquipmentStatus(_eq.Eq))
                {
                    EquipmentManager.Inst.CloseConnection(_eq.Eq);
                    InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("CouldNotConnect"));
                    alert.ShowPopup();
                    return false;
                }
            }

            //Decide what to do
            if (_eq.Eq.State == EquipmentState.Idle)
            {
                //Has user enough credit? CreditPayment
                if (_credit >= _eq.Eq.Price)
                {
                    return await DoPayment();
                }
                else
                //User wants to buy credit 
                if (selectedProvider.SelectedProvider == PaymentProvider.Credit)
                {
                    // The completion source must exist before BuyCreditNowTask starts the
                    // purchase, because BuyCreditResult resolves it.
                    tcsCredit = new TaskCompletionSource<bool>();
                    try
                    {
                        bool ok = await BuyCreditNowTask();
                        if (ok)
                        {
                            // ok only means the purchase was handed to a provider; this await
                            // lasts until BuyCreditResult reports the result.
                            var result = await tcsCredit.Task;
                            if (result)
                            {
                                tcsCredit = null;
                                // After the purchase, a connectable machine is checked again: a
                                // machine flagged as closed stops the flow, keeps the bought
                                // credit and navigates back, and otherwise the status is re-read
                                // before paying.
                                if (_eq.Eq.Connectable)
                                {
                                    SetBusy?.Invoke(true, "", "", false);
                                    if (!_eq.Eq.EquipmentOpen)
                                    {
                                        InputAlertDialogBase closedAlert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("EquipmentClosed") + "\n\r\n\r" + lang.Native("EquipmentClosedMoneySaved"));
                                        closedAlert.ShowPopup();
                                        EquipmentManager.Inst.CloseConnection(_eq.Eq);
                                        GoBack?.Invoke();
                                        return false;
                                    }
                                    if (await EquipmentManager.Inst.UpdateEquipmentStatus(_eq.Eq) == false)
                                    {
                                        BackendService.LogEvent(SystemEvent.Error(SystemEvent.ConnToEqFailed, "Could NOT Get Status", "", _eq.Eq.Id));

                                        InputAlertDialogBase alert = new InputAlertDialogBase("Info", lang.Native("CouldNotConnect"));
                                        alert.ShowPopup();
                                        EquipmentManager.Inst.CloseConnection(_eq.Eq);
                                        return false;
                                    }
                                }
                                // DoPayment re-reads the credit, so if the bought amount plus the
                                // old balance is still below the price it returns false without an
                                // alert.
                                if (_eq.Eq.State == EquipmentState.Idle)
                                {
                                    return await DoPayment();
                                }
                                else
                                {
                                    // The machine turned busy while credit was bought; the flow
                                    // falls through to the final return false.
                                    InputAlertDialogBase alert = new InputAlertDialogBase("Info", lang.Native("EquipmentBusy"));
                                    alert.ShowPopup();
                                    EquipmentManager.Inst.CloseConnection(_eq.Eq);
                                }
                            }
                            else //tcs says false
                            {
                                EquipmentManager.Inst.CloseConnection(_eq.Eq);
                                SetBusy?.Invoke(false, "", "", false);
                                
                            }
                        }
                        else //on buy credit not ok
                        {
                            EquipmentManager.Inst.CloseConnection(_eq.Eq);
                            SetBusy?.Invoke(false, "", "", false);
                            InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("PaymentCancelled"));
                            alert.ShowPopup();
                        }

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error during payment: {0}", ex.Message);
                        EquipmentManager.Inst.CloseConnection(_eq.Eq);
                    }
                    // Cleared on every exit from the try block, so a late BuyCreditResult cannot
                    // resolve a completion source from this run.
                    tcsCredit = null;
                }
                else //Credit and price not avaible
                {
                    // With a provider other than Credit, exactly the machine's price is bought.
                    // Example: price 15 in the machine's currency buys 15 of credit, and DoPayment
                    // then charges 15 from the new balance.
                    _creditEq.Price = _eq.Eq.Price;
                    _creditEq.Currency = _eq.Eq.Currency;

                    tcsCredit = new TaskCompletionSource<bool>();
                    try
                    {
                        // Uses the provider chosen on the page's selector directly, without the
                        // amount and provider dialogs of BuyCreditNowTask.
                        bool ok = await DoBuyCredit(selectedProvider.SelectedProvider);
                        if (ok)
                        {
                            var result = await tcsCredit.Task;
                            if (result)
                            {
                                tcsCredit = null;
                                if (_eq.Eq.Connectable)
                                {
                                    SetBusy?.Invoke(true, "", "", false);

                                    if (!_eq.Eq.EquipmentOpen)
                                    {
                                        // The alert is queued on the main thread, while the
                                        // connection is closed, the busy overlay cleared and the
                                        // page left right away on the current thread.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            InputAlertDialogBase closedAlert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("EquipmentClosed") + "\n\r\n\r" + lang.Native("EquipmentClosedMoneySaved"));
                                            closedAlert.ShowPopup();
                                        });
                                        EquipmentManager.Inst.CloseConnection(_eq.Eq);
                                        SetBusy?.Invoke(false, "", "", false);
                                        GoBack?.Invoke();
                                        return false;
                                    }

                                    if (await EquipmentManager.Inst.UpdateEquipmentStatus(_eq.Eq) == false)
                                    {
                                        BackendService.LogEvent(SystemEvent.Error(SystemEvent.ConnToEqFailed, "Could NOT Get Status", "", _eq.Eq.Id));
                                        // The message tells the user the bought credit is kept
                                        // even though the machine cannot be started.
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("EquipmentNotStarted") + "\n\r\n\r" + lang.Native("ConnectionLostMoneySaved"));
                                            alert.ShowPopup();
                                        });
                                        EquipmentManager.Inst.CloseConnection(_eq.Eq);
                                        SetBusy?.Invoke(false, "", "", false);
                                        GoBack?.Invoke();
                                        return false;
                                    }
                                }
                                if (_eq.Eq.State == EquipmentState.Idle)
                                {
                                    return await DoPayment();
                                }
                                else
                                {
                                    InputAlertDialogBase alert = new InputAlertDialogBase("Info", lang.Native("EquipmentBusy"));
                                    alert.ShowPopup();
                                    EquipmentManager.Inst.CloseConnection(_eq.Eq);
                                }
                            }
                            else //tcs
                            {
                                EquipmentManager.Inst.CloseConnection(_eq.Eq);
                                SetBusy?.Invoke(false, "", "", false);
                            }
                        }
                        else //not ok while buy credit
                        {
                            EquipmentManager.Inst.CloseConnection(_eq.Eq);
                            SetBusy?.Invoke(false, "", "", false);
                            InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("PaymentCancelled"));
                            alert.ShowPopup();
                        }


                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error during payment: {0}", ex.Message);
                        EquipmentManager.Inst.CloseConnection(_eq.Eq);
                    }
                    tcsCredit = null;
                }

                // Both purchase branches reach this when they did not return the result of
                // DoPayment earlier.
                return false;
            }
            else
            {
                InputAlertDialogBase alert = new InputAlertDialogBase("Info", lang.Native("EquipmentBusy"));
                alert.ShowPopup();
            }
            

            return false;

        }

        /// <summary>
        /// Charges the machine's price against the user's credit with the equipment's credit
        /// merchant id. It returns true as soon as the payment is handed to PaymentProxy, with
        /// PayNowResult as the callback that finishes the flow.
        /// </summary>
        private async Task<bool> DoPayment()
        {
            PaymentProvider Provider = PaymentProvider.Credit;

            // The balance is read again because a credit purchase may have changed it since
            // PayNowTask read it.
            _credit = await BackendService.GetCredit(_eq.Eq.ClusterId);

            // Example: credit 12.50 and price 15 returns false with no alert, and PayNowTask then
            // returns false as well.
            if (_credit < _eq.Eq.Price)
            {
                return false;
            }
            // Each case sets the merchant on that provider's manager and copies the same id into
            // Eq.MerchantId. The card case also sets the PayLike keys first, and any provider
            // without a case returns false before anything is logged.
            switch (Provider)
            {
                case PaymentProvider.MobilePay:
                    if (!PaymentProxy.GetManager(PaymentProvider.MobilePay).IsPaymentPossible())
                    {
                        InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("PlsInstallMobilePay"));
                        alert.ShowPopup();
                        PaymentProxy.GetManager(PaymentProvider.MobilePay).RequestPaymentInstall();
                        return false;
                    }
                    PaymentProxy.GetManager(PaymentProvider.MobilePay).SetMerchant(_eq.Eq.MobilePayMerchantId);
                    _eq.Eq.MerchantId = _eq.Eq.MobilePayMerchantId;
                    break;
                case PaymentProvider.PayPal:
                    PaymentProxy.GetManager(PaymentProvider.PayPal).SetMerchant(_eq.Eq.PayPalMerchantId);
                    _eq.Eq.MerchantId = _eq.Eq.PayPalMerchantId;
                    break;
                case PaymentProvider.Credit:
                    PaymentProxy.GetManager(PaymentProvider.Credit).SetMerchant(_eq.Eq.CreditMerchantId);
                    _eq.Eq.MerchantId = _eq.Eq.CreditMerchantId;
                    break;
                case PaymentProvider.CreditCard:
                    PayLikePayment.SetKeys(_eq.Eq.PayLikeApiKey, _eq.Eq.PayLikePublicKey);
                    PaymentProxy.GetManager(PaymentProvider.CreditCard).SetMerchant(_eq.Eq.PayLikeMerchantId);
                    _eq.Eq.MerchantId = _eq.Eq.PayLikeMerchantId;
                    break;
                default:
                    return false;
            }

            BackendService.LogEvent(SystemEvent.Info(SystemEvent.PaymentInit, "using "+Provider.ToString(), "", _eq.Eq.Id));

            // The overlay stays on until PayNowResult or StartCommandResultCallback turns it off.
            SetBusy?.Invoke(true, lang.Native("ProcessingPayment"), "", false);
            // The payment runs asynchronously and its result arrives in PayNowResult.
            PaymentProxy.PerformPayment(Provider, _eq.Eq, PayNowResult);
            //Just wait for the call back.

            return true;
        }

        /// <summary>
        /// Runs when the provider reports the payment. Cancel and error close the connection and
        /// clear the busy overlay with an alert. Success records the transaction, starts the
        /// machine, and lets StartCommandResultCallback finish the page.
        /// </summary>
        private async void PayNowResult(PaymentResult result, string orderId, string transId, decimal fee, string msg)
        {
            if (result == PaymentResult.Cancelled)
            {
                EquipmentManager.Inst.CloseConnection(_eq.Eq);
                Device.BeginInvokeOnMainThread(() => {
                    SetBusy?.Invoke(false, "", "", false);
                    InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("PaymentCancelled"));
                    alert.ShowPopup();
                    Analytics.TrackEvent("PaymentCancelled");
                    BackendService.LogEvent(SystemEvent.Info(SystemEvent.PaymentFailure, "Cancelled", orderId, _eq.Eq.Id));
                }
                );
            }
            else if (result == PaymentResult.Error)
            {
                EquipmentManager.Inst.CloseConnection(_eq.Eq);
                Device.BeginInvokeOnMainThread(async () => {
                    SetBusy?.Invoke(false, "", "", false);
                    InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("PaymentError"));
                    alert.ShowPopup();
                    Analytics.TrackEvent("PaymentError");
                    BackendService.LogEvent(SystemEvent.Error(SystemEvent.PaymentFailure, msg, orderId, _eq.Eq.Id));

                    // The failure is registered with the backend only when the provider returned a
                    // message.
                    if (!string.IsNullOrEmpty(msg))
                    {
                        await BackendService.RegisterFailure(_eq.Eq, msg);
                    }
                }
                );
            
            }
            else if (result == PaymentResult.Success)
            {
                Device.BeginInvokeOnMainThread(() => {
                    SetBusy?.Invoke(true, lang.Native("Executing"), lang.Native("PleaseWait"), false);
                }
                );
                Analytics.TrackEvent("PaymentSuccess");
                BackendService.LogEvent(SystemEvent.Info(SystemEvent.PaymentComplete, "TID:" + transId, orderId, _eq.Eq.Id));

                // If the transaction cannot be recorded, the machine is not started and the price
                // goes back to credit as after a failed start.
                if (!await BackendService.RegisterTransaction(_eq.Eq, orderId, transId, fee, msg))
                {
                    await BackendService.RegisterFailure(_eq.Eq, "TransRecordFailure");
                    Analytics.TrackEvent("TransRecordFailure");
                    XFToast.LongMessage(lang.Native("Error"));
                    StartCommandResultCallback(_eq.Eq, EquipmentResponse.NoConnection);
                    return;
                }

                // A connectable machine gets a direct command chosen by its type, and its response
                // goes straight to StartCommandResultCallback. Other machines are started through
                // StartEquipment, which is given the same callback.
                if (_eq.Eq.Connectable)
                {
                    BackendService.LogEvent(SystemEvent.Info(SystemEvent.StartEquipmentSent, _eq.Eq.Type.ToString(), orderId, _eq.Eq.Id));
                    EquipmentResponse response = EquipmentResponse.NoConnection;
                    // A type not listed here keeps the NoConnection response, so it is handled as
                    // a failed start and the price is returned to credit.
                    switch (_eq.Eq.Type)
                    {
                        case EquipmentType.ClickOnce:
                        case EquipmentType.ClickOnceTime:
                        case EquipmentType.Feedback:
                            response = await EquipmentManager.Inst.ClickEquipmentOnce(_eq.Eq);
                            break;
                        case EquipmentType.PayWithCoins:
                        case EquipmentType.PayMoney:
                            response = await EquipmentManager.Inst.TransferMoneyToEquipment(_eq.Eq);
                            break;
                        case EquipmentType.ClickMulti:
                        case EquipmentType.ClickMultiFixed:
                            response = await EquipmentManager.Inst.ClickEquipmentMulti(_eq.Eq);
                            break;
                    }
                    StartCommandResultCallback(_eq.Eq, response);
                }
                else
                {
                    EquipmentManager.Inst.StartEquipment(_eq.Eq, StartCommandResultCallback);
                }


                // Clears the pending payment on the MobilePay manager and shows a success toast
                // once the start command has been issued.
                Device.BeginInvokeOnMainThread(() => { 
                    PaymentProxy.GetManager(PaymentProvider.MobilePay).ClearPayment();
                    XFToast.LongMessage(lang.Native("Success"));
                }
                );
            }
        }
        /// <summary>
        /// Finishes the flow once the start command is answered. It clears the machine's
        /// RequestState, logs the result and, on any response other than Ok, gives the price back
        /// as credit. It then shows a response-specific alert on the main thread, closes the
        /// connection, and navigates back after a delay.
        /// </summary>
        private async void StartCommandResultCallback(Equipment.Equipment eq, EquipmentResponse response)
        {
            if (eq != null) { eq.RequestState = EquipmentState.None; };
            if (response == EquipmentResponse.Ok)
            {
                BackendService.LogEvent(SystemEvent.Info(SystemEvent.StartEquipmentOk, "Command OK", "", _eq.Eq.Id));
                Analytics.TrackEvent("EquipmentStarted");               
            }
            else
            {
                Analytics.TrackEvent("EquipmentNotStarted");
                BackendService.LogEvent(SystemEvent.Error(SystemEvent.StartEquipmentFailure, response.ToString(), "", _eq.Eq.Id));

                await BackendService.RegisterFailure(eq, String.Format("{0}", ErrorCodes.NotStarted.ToString()));
                // Credit is returned by charging a negative price. Example: price 15 makes a
                // credit payment of -15 to the same cluster and credit merchant, with no result
                // callback.
                _creditEq.Price = -_eq.Eq.Price;
                _creditEq.Currency = _eq.Eq.Currency;
                _creditEq.CreditMerchantId = _eq.Eq.CreditMerchantId;
                _creditEq.ClusterId = _eq.Eq.ClusterId;
                _creditEq.RealMAC = _eq.Eq.RealMAC;
                CreditPaymentManager CreditReturnManager = new CreditPaymentManager();
                CreditReturnManager.SetMerchant(_creditEq.CreditMerchantId);
                CreditReturnManager.PerformPayment(_creditEq, null);
                
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (response != EquipmentResponse.Ok)
                {
                    // Only NoConnection, Active and NoResponse get an alert; any other non-Ok
                    // response only closes the connection and navigates back.
                    switch (response)
                    {
                        case EquipmentResponse.NoConnection:
                        {
                            InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"),lang.Native("EquipmentNotStarted") + "\n\r\n\r"+ lang.Native("ConnectionLostMoneySaved"));
                            alert.ShowPopup();
                            break;
                        }
                        case EquipmentResponse.Active:
                        {
                            InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("EquipmentBusy"));
                            alert.ShowPopup();
                            break;
                        }
                        case EquipmentResponse.NoResponse:
                        {
                            InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("EquipmentNotSupported"));
                            alert.ShowPopup();
                            break;
                        }
                    }
                }
                    EquipmentManager.Inst.CloseConnection(_eq.Eq);
                    PaymentProxy.GetManager(PaymentProvider.MobilePay).ClearPayment();
                    // The overlay and any alert stay on screen for 4 seconds before the busy state
                    // is cleared and the page goes back.
                    await Task.Delay(4000);
                    SetBusy?.Invoke(false, "", "", false);
                    GoBack?.Invoke();
            }
            );

        }

        /// <summary>
        /// Lets the user pick an amount, then a provider, and starts that credit purchase. It
        /// returns true only when both dialogs are confirmed and DoBuyCredit has handed the
        /// purchase to a provider. The caller must already have created tcsCredit, because the
        /// result arrives in BuyCreditResult.
        /// </summary>
        public async Task<bool> BuyCreditNowTask()
        {
            AmountSelector asel = new AmountSelector(page, _eq);
            if (await asel.ShowModal())
            {
                // The chosen amount becomes the price charged for the purchase, in the machine's
                // currency.
                _creditEq.Price = asel.Amount;
                _creditEq.Currency = _eq.Eq.Currency;

                // Credit, price and currency are set to zero and empty values for this selector,
                // and only the payment methods allowed by the machine are offered.
                PaymentSelector ps = new PaymentSelector(page, true);
                ps.AvailablePaymentMethod = _eq.Eq.PaymentMethod;
                ps.Credit = decimal.Zero;
                ps.Price = decimal.Zero;
                ps.Currency = "";
                if (await ps.ShowModal())
                {
                    // A failed MobilePay check returns false, so the caller does not wait on the
                    // completion source.
                    if (!await DoBuyCredit(ps.SelectedProvider))
                        return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Fills _creditEq with the machine's cluster, id and MAC and sets the merchant for the
        /// chosen provider. It then starts the purchase with BuyCreditResult as the callback and
        /// returns true; only the MobilePay availability check returns false.
        /// </summary>
        private async Task<bool> DoBuyCredit(PaymentProvider buyProvider)
        {
            _creditEq.ClusterId = _eq.Eq.ClusterId;
            _creditEq.Id = _eq.Eq.Id;
            _creditEq.RealMAC = _eq.Eq.RealMAC;

            switch (buyProvider)
            {
                case PaymentProvider.MobilePay:
                    if (!PaymentProxy.GetManager(PaymentProvider.MobilePay).IsPaymentPossible())
                    {
                        InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("PlsInstallMobilePay"));
                        alert.ShowPopup();
                        PaymentProxy.GetManager(PaymentProvider.MobilePay).RequestPaymentInstall();
                        return false;
                    }
                    _creditEq.MerchantId = _eq.Eq.MobilePayMerchantId;
                    PaymentProxy.GetManager(PaymentProvider.MobilePay).SetMerchant(_creditEq.MerchantId);
                    break;
                case PaymentProvider.PayPal:
                    _creditEq.MerchantId = _eq.Eq.PayPalMerchantId;
                    PaymentProxy.GetManager(PaymentProvider.PayPal).SetMerchant(_creditEq.MerchantId);
                    break;
                case PaymentProvider.CreditCard:
                    PayLikePayment.SetKeys(_eq.Eq.PayLikeApiKey, _eq.Eq.PayLikePublicKey);
                    _creditEq.MerchantId = _eq.Eq.PayLikeMerchantId;
                    PaymentProxy.GetManager(PaymentProvider.CreditCard).SetMerchant(_eq.Eq.PayLikeMerchantId);
                    break;
            }

            BackendService.LogEvent(SystemEvent.Info(SystemEvent.PaymentInit, "BuyCredit using " + buyProvider.ToString(), "", _eq.Eq.Id));

            SetBusy?.Invoke(true, lang.Native("ProcessingPayment"), "", false);
            // The amount charged is _creditEq.Price, set earlier by the amount dialog or by
            // PayNowTask.
            PaymentProxy.PerformPayment(buyProvider, _creditEq, BuyCreditResult);
            //Just wait for the call back.

            return true;
        }
        /// <summary>
        /// Runs when the provider reports the credit purchase, and resolves tcsCredit so the
        /// waiting PayNowTask can continue. Cancel and error show an alert and resolve it with
        /// false; success records the credit and resolves it with true.
        /// </summary>
        private async void BuyCreditResult(PaymentResult result, string orderId, string transId, decimal fee, string msg)
        {
            if (result == PaymentResult.Cancelled)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    SetBusy?.Invoke(false, "", "", false);
                    InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("PaymentCancelled"));
                    alert.ShowPopup();
                    Analytics.TrackEvent("PaymentCancelled");
                    BackendService.LogEvent(SystemEvent.Info(SystemEvent.PaymentFailure, "BuyCredit cancelled", orderId, _eq.Eq.Id));
                }
                );
                // Resolved right after the alert is queued, so PayNowTask may resume before the
                // alert appears.
                tcsCredit?.SetResult(false);

            }
            else if (result == PaymentResult.Error)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    SetBusy?.Invoke(false, "", "", false);
                    InputAlertDialogBase alert = new InputAlertDialogBase(lang.Native("Error"), lang.Native("PaymentError"));
                    alert.ShowPopup();
                    Analytics.TrackEvent("PaymentError");
                    BackendService.LogEvent(SystemEvent.Error(SystemEvent.PaymentFailure, "BuyCredit", orderId, _eq.Eq.Id));
                    if (!string.IsNullOrEmpty(msg))
                    {
                        // The failure is registered against the purchase record in _creditEq
                        // rather than the machine.
                        await BackendService.RegisterFailure(_creditEq, msg);
                    }
                }
                );
                tcsCredit?.SetResult(false);

            }
            else if (result == PaymentResult.Success)
            {
                Device.BeginInvokeOnMainThread(() => {
                    SetBusy?.Invoke(true, lang.Native("Executing"), lang.Native("PleaseWait"), false);
                }
                );
                BackendService.LogEvent(SystemEvent.Info(SystemEvent.PaymentComplete, "BuyCredit TID:" + transId, orderId, _eq.Eq.Id));

                // The result of recording the credit is only logged; the flow goes on to resolve
                // tcsCredit with true either way, and DoPayment's re-read of the credit decides
                // whether the machine is paid for.
                if (await BackendService.RegisterCreditTransaction(_creditEq, orderId, transId, fee, msg))
                {
                    Analytics.TrackEvent("CreditChargeSuccess");
                    BackendService.LogEvent(SystemEvent.Info(SystemEvent.CreditPayin, "OK. Amount:"+_creditEq.Price.ToString(), "", _eq.Eq.Id));
                    
                }
                else
                {
                    BackendService.LogEvent(SystemEvent.Error(SystemEvent.CreditPayin, "ERROR. Amount:"+_creditEq.Price.ToString(), "", _eq.Eq.Id));
                }

                Device.BeginInvokeOnMainThread(async () => {
                    SetBusy?.Invoke(false, "", "", false);
                    PaymentProxy.GetManager(PaymentProvider.MobilePay).ClearPayment();
                    XFToast.LongMessage(lang.Native("Success"));
                    // Resolved inside the main-thread block, so PayNowTask resumes only after the
                    // overlay is cleared and the toast is shown.
                    tcsCredit?.SetResult(true);
                }
                );
            }
        }
    }

}
