using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using GarlaDor.Backend;
using GarlaDor.Host;
using Radio;
using Xamarin.Essentials;
using Xunit;

namespace GarlaDor.Tests
{
    // Paying and starting through the app's screens: credit, top-ups by card and PayPal on the billing stand-ins.
    public class PaymentTests : IDisposable
    {
        const string Washer = "A00000000001";   // "Washer 1", 25 DKK, connectable, hatch pulse 5
        const string Dryer = "A00000000002";    // "Dryer 2", 15 DKK, started by advertising
        const string Started = "[toast] Success";

        static string User => Plugin.DeviceInfo.CrossDeviceInfo.Current.Id;

        // The card and PayPal stand-ins decline again when each test ends.
        public void Dispose() => Billing.PayLikeApproves = Billing.PayPalApproves = false;

        static decimal Credit(HostRunner host) => host.Backend.State.GetCredit(User, 1);

        // The app with the given credit, no saved card or payment method.
        static HostRunner Start(decimal credit)
        {
            foreach (var key in new[] { Settings.DefaultPayment, Settings.CardEnding, Settings.CardData, Settings.CardIssuerBin })
                Preferences.Remove(key);
            var host = HostRunner.Start();
            host.Backend.State.SetCredit(User, 1, credit);
            return host;
        }

        // Opens the machine from the list once the list shows it idle (its row then shows the price).
        static void Open(HostRunner host, string row)
        {
            var line = host.WaitFor(row, 20).Split('\n').First(l => l.Contains(": " + row));
            host.Send("row " + line.Trim().Split(' ', ':')[1]);
            host.WaitFor("btnContinue");
            Thread.Sleep(1000);  // the page reads the credit first, as a user sees it
        }

        static void WaitUntil(Func<bool> condition, double seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(50);
            }
        }

        // Continue with too little credit: account, the amount (50 DKK), then the given method.
        static void TopUp(HostRunner host, string method, string amount = "Account 50.00 DKK")
        {
            host.Send("tap btnContinue");
            if (!Preferences.ContainsKey(Settings.DefaultPayment))
            {
                host.WaitFor("layoutAccount");
                host.Send("tap layoutAccount");
            }
            host.WaitFor(amount);
            host.Send("tap " + amount);
            host.WaitFor(method);
            host.Send("tap " + method);
        }

        // The top-up's toast says the same as the start's: the start is seen at the backend and the machine.
        static void WaitForStart(HostRunner host, decimal credit)
        {
            WaitUntil(() => Credit(host) == credit && Air.Find(Washer).State == MachineState.Active, 30);
        }

        // A card top-up of 50 approved by the card form, the card saved behind PIN 1234, then the start.
        static void TopUpByNewCard(HostRunner host)
        {
            TopUp(host, "layoutCredit");
            host.WaitFor("Create a PIN code", 15);
            host.Send("enter ed1 1234");
            host.WaitFor("Repeat the PIN code");
            host.Send("enter ed1 1234");
            WaitForStart(host, 25);
        }

        [Fact]
        public void ContinueWithEnoughCreditPaysAndStarts()
        {
            using (var host = Start(200))
            {
                int transactions = host.Backend.State.Transactions.Count;
                Open(host, "Washer 1 | 25.00 DKK");
                host.Send("tap btnContinue");
                host.WaitFor(Started, 30);
                Assert.Equal(175, Credit(host));
                Assert.Equal(transactions + 1, host.Backend.State.Transactions.Count);
                Assert.Equal(MachineState.Active, Air.Find(Washer).State);
            }
        }

        [Fact]
        public void CardTopUpApprovedPaysAndStarts()
        {
            using (var host = Start(0))
            {
                Billing.PayLikeApproves = true;
                Open(host, "Washer 1 | 25.00 DKK");
                TopUpByNewCard(host);
                Assert.True(Preferences.ContainsKey(Settings.CardData));
            }
        }

        [Fact]
        public void PayPalTopUpApprovedPaysAndStarts()
        {
            using (var host = Start(0))
            {
                Billing.PayPalApproves = true;
                Open(host, "Washer 1 | 25.00 DKK");
                TopUp(host, "imgPaypal");
                WaitForStart(host, 25);
            }
        }

        // The top-up amounts are written with a decimal point: read alike under a locale with a decimal comma.
        [Fact]
        public void ATopUpAmountWithDecimalsIsReadAlikeUnderEveryLocale()
        {
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            var danish = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("da-DK");
            var equipments = HostRunner.SharedBackend.State.Data["equipments"];
            var saved = equipments[Washer].DeepClone();
            equipments[Washer]["Config"] = "PLSH=20;PLSL=10;CRCL=25.50,100,200;CLKC=1;PLOH=5";
            try
            {
                using (var host = Start(0))
                {
                    Billing.PayPalApproves = true;
                    Open(host, $"Washer 1 | {25M.ToString("N", danish)} DKK");
                    TopUp(host, "imgPaypal", $"Account {25.50M.ToString("N", danish)} DKK");
                    WaitForStart(host, 0.50M);
                }
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
                equipments[Washer] = saved;
            }
        }

        // The wallet app is not installed: asked to install it, the top-up ends as cancelled and the screen is given back.
        [Fact]
        public void WalletTopUpWithoutTheWalletAppIsCancelled()
        {
            using (var host = Start(0))
            {
                Open(host, "Washer 1 | 25.00 DKK");
                TopUp(host, "imgMobilepay");
                var screen = host.WaitFor("The payment was cancelled.", 15);
                Assert.Contains("Please install the wallet app.", screen);
                WaitUntil(() => !host.Screen.Contains("busy"), 5);
            }
        }

        [Fact]
        public void DeclinedCardTopUpSpendsNothing()
        {
            using (var host = Start(0))
            {
                int credits = host.Backend.State.CreditTransactions.Count, transactions = host.Backend.State.Transactions.Count;
                Open(host, "Washer 1 | 25.00 DKK");
                TopUp(host, "layoutCredit");
                host.WaitFor("The payment failed.", 15);
                Assert.Equal(0, Credit(host));
                Assert.Equal(credits, host.Backend.State.CreditTransactions.Count);
                Assert.Equal(transactions, host.Backend.State.Transactions.Count);
                Assert.Equal(MachineState.Idle, Air.Find(Washer).State);
            }
        }

        [Fact]
        public void SavedCardPaysAfterTheRightPin()
        {
            using (var host = Start(0))
            {
                Billing.PayLikeApproves = true;
                Open(host, "Washer 1 | 25.00 DKK");
                TopUpByNewCard(host);
                host.Backend.State.SetCredit(User, 1, 0);
                host.WaitFor("list devices", 15);
                Open(host, "Washer 1 | 25.00 DKK");
                TopUp(host, "layoutCredit");
                host.WaitFor("entry ed1", 15);
                host.Send("enter ed1 9999");
                host.WaitFor("2 tries left", 15);
                host.Send("tap CloseButton");
                WaitUntil(() => !host.Screen.Contains("-- popup") && host.Screen.Contains("entry ed1"), 10);
                host.Send("enter ed1 1234");
                host.WaitFor("== ConfirmPay", 15);
                host.Send("tap sliderPay");
                WaitForStart(host, 25);
            }
        }

        [Fact]
        public void StartTheMachineDoesNotAnswerRefunds()
        {
            using (var host = Start(200))
            {
                int failures = host.Backend.State.Failures.Count;
                Open(host, "Dryer 2 | 15.00 DKK");
                Air.SetInRange(Dryer, false);
                try
                {
                    host.Send("tap btnContinue");
                    host.WaitFor(Started, 15);
                    Assert.Equal(185, Credit(host));
                    host.WaitFor("This machine is not supported.", 40);
                    WaitUntil(() => Credit(host) == 200, 10);
                    Assert.Equal(failures + 1, host.Backend.State.Failures.Count);
                }
                finally
                {
                    Air.SetInRange(Dryer, true);
                }
            }
        }

        [Fact]
        public void UnlockPulsesTheHatchWithoutPaying()
        {
            using (var host = Start(200))
            {
                Open(host, "Washer 1 | 25.00 DKK");
                host.Send("tap btnUnlock");
                WaitUntil(() => Air.Find(Washer).State == MachineState.Active, 15);
                Assert.Equal(5, Air.Find(Washer).LastValue);
                Assert.Equal(200, Credit(host));
            }
        }

        // Outside the opening hours the unlock button stays and opens the hatch; out of range, the tap gives the screen back.
        [Theory]
        [InlineData(2)]   // the details page, opened from the list
        [InlineData(1)]   // the list's view of the one machine
        public void AClosedMachineUnlocksAndAnUnlockOutOfRangeGivesTheScreenBack(int equipmentCount)
        {
            var equipments = HostRunner.SharedBackend.State.Data["equipments"];
            var saved = equipments[Washer].DeepClone();
            equipments[Washer]["OpeningTime"] = DateTime.Now.AddHours(2).ToString("HH:mm");
            equipments[Washer]["ClosingTime"] = DateTime.Now.AddHours(3).ToString("HH:mm");
            equipments[Washer]["EquipmentCount"] = equipmentCount;
            try
            {
                using (var host = Start(200))
                {
                    if (equipmentCount == 1)
                        Air.SetInRange(Dryer, false);
                    else
                        Open(host, "Washer 1 | Closed");
                    host.WaitFor("btnUnlock", 20);
                    Equipment.EquipmentManager.Inst.GetEquipments(out var seen);
                    var washer = seen.First(e => e.RealMAC.ToString() == Washer);
                    Air.SetInRange(Washer, false);
                    host.Send("tap btnUnlock");
                    host.WaitFor("busy");
                    WaitUntil(() => !host.Screen.Contains("busy"), 20);
                    Air.SetInRange(Washer, true);
                    // The list's view shows the machine again once it is heard (the details page stops scanning).
                    WaitUntil(() => host.Screen.Contains("btnUnlock") && (equipmentCount == 2 || Equipment.EquipmentManager.Inst.IsEquipmentAvailable(washer)), 20);
                    host.Send("tap btnUnlock");
                    WaitUntil(() => Air.Find(Washer).State == MachineState.Active, 15);
                    Assert.Equal(5, Air.Find(Washer).LastValue);
                    Assert.Equal(200, Credit(host));
                }
            }
            finally
            {
                Air.SetInRange(Washer, true);
                Air.SetInRange(Dryer, true);
                equipments[Washer] = saved;
            }
        }
    }
}
