using System;
using System.Linq;
using System.Threading;
using GarlaDor.Host;
using Radio;
using Xunit;
using Zenbenix.StandIn;

namespace GarlaDor.Tests
{
    // Topping up credit with the wallet app (ZenbeNix SDK through the Org binding and the JNI stand-in).
    public class WalletTests : IDisposable
    {
        const string Washer = "A00000000001";

        // Washer 1 costs 25 DKK; with no credit, the wallet is chosen and Continue tapped.
        static HostRunner PayWithWallet(bool installed, WalletAnswer answer)
        {
            WalletApp.Installed = installed;
            WalletApp.Answer = answer;
            var host = HostRunner.Start();
            // Credit starts at 0, so the 25 DKK cannot be paid from credit and the payment method
            // choice is offered.
            host.Backend.State.SetCredit(Plugin.DeviceInfo.CrossDeviceInfo.Current.Id, 1, 0);
            host.WaitFor("row 0: Washer 1");
            host.Send("row 0");
            host.WaitFor("imgSelectMethod");
            host.Send("tap imgSelectMethod");
            host.WaitFor("imgMobilepay");
            host.Send("tap imgMobilepay");
            host.WaitFor("btnContinue");
            host.Send("tap btnContinue");
            return host;
        }

        public void Dispose()
        {
            WalletApp.Installed = false;
            WalletApp.Answer = WalletAnswer.Cancel;
            // xUnit calls this after each test, and resetting the statics and the stored default
            // payment keeps one test's wallet setup from carrying into the next.
            Xamarin.Essentials.Preferences.Remove(Settings.DefaultPayment);   // the wallet chosen as default
        }

        static decimal Credit(HostRunner host) => host.Backend.State.GetCredit(Plugin.DeviceInfo.CrossDeviceInfo.Current.Id, 1);

        [Fact]
        public void WalletNotInstalledAsksToInstallIt()
        {
            using (var host = PayWithWallet(false, WalletAnswer.Approve))
            {
                host.WaitFor("Please install the wallet app.");
                // Without the wallet installed, the host opens the wallet's store page by package
                // name and never sends a payment request.
                Assert.Contains(host.Activity.StartedIntents, i => i.Key.Action == "android.intent.action.VIEW"
                    && i.Key.GetStringExtra("uri") == "market://details?id=" + WalletApp.PackageName);
                Assert.DoesNotContain(host.Activity.StartedIntents, i => i.Key.Action == WalletApp.PaymentAction);
            }
        }

        [Fact]
        public void WalletApprovesCreditIsToppedUpAndTheMachineStarts()
        {
            using (var host = PayWithWallet(true, WalletAnswer.Approve))
            {
                // The top-up's toast reads as the start's: the start is seen at the machine, the payment at the backend.
                Assert.True(SpinWait.SpinUntil(() => Air.Find(Washer).State == MachineState.Active, 30000));
                Assert.Equal(0m, Credit(host));                          // 25 topped up, 25 paid
                // The wallet is asked for exactly the washer's price, passed as the string "25".
                Assert.Equal("25", WalletApp.Requests.Last().GetStringExtra(WalletApp.ExtraAmount));
            }
        }

        [Fact]
        public void WalletFailsShowsTheErrorAndSpendsNothing()
        {
            using (var host = PayWithWallet(true, WalletAnswer.Fail))
            {
                host.WaitFor("The payment failed.", 30);
                Assert.True(SpinWait.SpinUntil(() => host.Backend.State.Failures.ToArray()
                    .Any(f => f.ToJsonString().Contains($"MP Error Code: {WalletApp.ErrorCode}")), 5000));
                // A credit of 0 means nothing was topped up or paid, and the washer never left
                // Idle.
                Assert.Equal(0m, Credit(host));
                Assert.Equal(MachineState.Idle, Air.Find(Washer).State);
            }
        }
    }
}
