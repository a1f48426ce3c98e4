using System;
using System.Linq;
using System.Threading;
using GarlaDor.Host;
using Plugin.DeviceInfo;
using Xunit;

// The app keeps state in statics (as on a phone, one process): the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarlaDor.Tests
{
    public class HostTests
    {
        [Fact]
        public void TheStartShowsTheMachineList()
        {
            using (var host = HostRunner.Start())
            {
                Assert.StartsWith("== EquipmentList", host.Screen);
                Assert.IsType<MainActivity>(host.Activity);
            }
        }

        // MainActivity hands the back button to a page that overrides it: the card form logs it and cancels.
        [Fact]
        public void BackOnTheCardFormRunsThePagesBackAction()
        {
            Settings.SetPaymentMethod(Payment.PaymentProvider.Credit);
            // A card saved by an earlier test or run would be asked for its PIN instead of the card form.
            foreach (var key in new[] { Settings.CardEnding, Settings.CardData, Settings.CardIssuerBin })
                Xamarin.Essentials.Preferences.Remove(key);
            using (var host = HostRunner.Start())
            {
                host.Backend.State.SetCredit(CrossDeviceInfo.Current.Id, 1, 10);
                var row = host.WaitFor("Washer 1", 20).Split('\n').First(l => l.Contains(": Washer 1"));
                host.Send("row " + row.Trim().Split(' ', ':')[1]);
                host.WaitFor("Account 10 DKK");
                host.Send("tap btnContinue");
                host.WaitFor("Account 50.00 DKK");
                host.Send("tap Account 50.00 DKK");
                host.WaitFor("layoutCredit");
                host.Send("tap layoutCredit");
                host.WaitFor("== PayLikePopup", 15);
                host.Send("back");
                host.WaitFor("== EquipmentDetails", 15);
                var end = DateTime.UtcNow.AddSeconds(10);
                while (!host.Backend.State.Events.Any(e => (int)e["EventId"] == 9000))
                {
                    Assert.True(DateTime.UtcNow < end, "the card form's back action logged nothing");
                    Thread.Sleep(50);
                }
                Assert.Equal(10, host.Backend.State.GetCredit(CrossDeviceInfo.Current.Id, 1));
            }
        }
    }
}
