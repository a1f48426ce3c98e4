using System;
using System.Threading.Tasks;
using GarlaDor.BLE;
using GarlaDor.Equipment;
using GarlaDor.Host;
using Plugin.DeviceInfo;
using Xunit;

namespace GarlaDor.Tests
{
    // BackendService as the app calls it, against the backend stand-in of this process.
    public class BackendTests
    {
        readonly Backend.BackendServer _backend = HostRunner.SharedBackend;
        // Created as the app creates it: its constructor initialises BackendService.
        readonly EquipmentManager _manager = EquipmentManager.Inst;

        static async Task<Equipment.Equipment> Fetch(string mac)
        {
            var eq = new Equipment.Equipment { RealMAC = new BLEAddress(mac) };
            // InfoLoaded takes FetchBackendData's result, so a failed lookup shows as false, as it
            // does for the unknown MAC and for the wrong key below.
            eq.InfoLoaded = await BackendService.FetchBackendData(eq);
            return eq;
        }

        [Fact]
        public async Task CreditTopUpThenSpendThenRefusedWhenShort()
        {
            var eq = await Fetch("A00000000001");
            // Credit starts at zero, so the expected balance of 40 minus the price follows from
            // this test alone.
            _backend.State.SetCredit(CrossDeviceInfo.Current.Id, eq.ClusterId, 0M);
            decimal price = eq.Price;
            // The registered top-up takes its amount from eq.Price, so Price is set to 40 for the
            // registration and put back before spending. With the washer's price of 25, one
            // payment leaves 15.
            eq.Price = 40M;
            Assert.True(await BackendService.RegisterCreditTransaction(eq, Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), 0M, ""));
            eq.Price = price;
            Assert.True(await BackendService.PerformCreditPayment(eq, Guid.NewGuid().ToString(), Guid.NewGuid().ToString()));
            Assert.Equal(40M - price, await BackendService.GetCredit(eq.ClusterId));
            // A second payment needs 25 but only 15 is left, so it is refused and the balance
            // stays at 15.
            Assert.False(await BackendService.PerformCreditPayment(eq, Guid.NewGuid().ToString(), Guid.NewGuid().ToString()));
            Assert.Equal(40M - price, await BackendService.GetCredit(eq.ClusterId));
        }

        [Fact]
        public async Task FetchBackendDataOfKnownAndUnknownMachineAndWithAnotherApiKey()
        {
            var known = await Fetch("A00000000001");
            Assert.True(known.InfoLoaded);
            Assert.Equal("Washer 1", known.Name);
            Assert.Equal(25M, known.Price);
            Assert.Equal(5, known.PulseOpenHatchTime);
            Assert.True(known.EquipmentOpen);

            var unknown = await Fetch("A0000000FFFF");
            Assert.False(unknown.InfoLoaded);
            Assert.Equal("Unknown Machine", unknown.Name);

            // The server refuses a key other than its own.
            string key = DataSecurity.GetAPIKey();
            Environment.SetEnvironmentVariable("GARLADOR_API_KEY", "another-key");
            // Init is called again after the variable changes, so the next request carries the
            // other key.
            BackendService.Init();
            try
            {
                Assert.False((await Fetch("A00000000001")).InfoLoaded);
            }
            finally
            {
                // The key is restored and Init is called again even when the assertion fails, so
                // later tests send the server's own key.
                Environment.SetEnvironmentVariable("GARLADOR_API_KEY", key);
                BackendService.Init();
            }
        }

        [Fact]
        public async Task HistoryListsRegisteredTransaction()
        {
            var eq = await Fetch("A00000000002");
            string transId = Guid.NewGuid().ToString();
            Assert.True(await BackendService.RegisterTransaction(eq, Guid.NewGuid().ToString(), transId, 0M, ""));

            var history = await BackendService.FetchTransHistory(CrossDeviceInfo.Current.Id);
            // Matching on the transaction id picks this test's record out of a history that other
            // tests also fill. The record's amount is the dryer's price of 15, although 0M was
            // passed when registering.
            var record = Assert.Single(history, r => r.PaymentId == transId);
            Assert.Equal("Dryer 2", record.EquipmentName);
            Assert.Equal(15M, record.Amount);
            Assert.Equal("DKK", record.Currency);
        }
    }
}
