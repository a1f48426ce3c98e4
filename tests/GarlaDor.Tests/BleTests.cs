/*
 * Drives the app's BLE paths end to end. A HostRunner runs the app against the simulated radio,
 * the tests type commands into it (row, tap, enter, pick) and wait for text on its screen, and Air
 * shows what each simulated machine received and what state it is in. StartWithList waits until
 * both machines are listed and their keys come from fresh advertisements, and ServicePage builds
 * on it to open the service page on the washer. Two tests need no host: they check DataSecurity's
 * encoding and checksums and the byte layout of a money request.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GarlaDor.BLE;
using GarlaDor.Equipment;
using GarlaDor.Host;
using Radio;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace GarlaDor.Tests
{
    // The BLE jobs through the app, with the machines of stubs/Host/machines.json on the simulated radio:
    // Washer 1 (A00000000001, connectable) and Dryer 2 (A00000000002, not connectable).
    public class BleTests
    {
        const string Washer = "A00000000001", Dryer = "A00000000002";

        /// <summary>
        /// Waits for both rows with their prices, then zeroes each Key1 and waits until each is
        /// non-zero again. This makes sure the keys in use came from this host's machines and not
        /// from a previous host.
        /// </summary>
        static HostRunner StartWithList()
        {
            var host = HostRunner.Start();
            host.WaitFor("Washer 1 | 25.00 DKK", 30);
            host.WaitFor("Dryer 2 | 15.00 DKK", 30);
            // The machines restart with each host (new keys): wait for their advertisements
            var eqs = new[] { Eq(Washer), Eq(Dryer) };
            foreach (var eq in eqs)
                eq.Key1 = 0;
            WaitUntil(() => eqs.All(eq => eq.Key1 != 0), 5);
            return host;
        }

        /// <summary>
        /// Polls the condition every 50 ms. Once the deadline has passed it throws
        /// TimeoutException, which fails the test.
        /// </summary>
        static void WaitUntil(Func<bool> condition, double seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Finds the equipment by its MAC as text in EquipmentManager's list. First throws if the
        /// machine is not listed, so this is only called after the list holds both machines.
        /// </summary>
        static Equipment.Equipment Eq(string mac)
        {
            EquipmentManager.Inst.GetEquipments(out var all);
            return all.First(e => e.RealMAC.ToString() == mac);
        }

        [Fact]
        public void FindsBothMachinesWithBackendData()
        {
            using (var host = StartWithList())
            {
                Assert.True(Eq(Washer).Connectable);
                Assert.False(Eq(Dryer).Connectable);
            }
        }

        [Fact]
        public void PaidStartTurnsConnectableMachineActiveOverGatt()
        {
            using (var host = StartWithList())
            {
                // Row 0 is the washer, which is connectable, so the paid start must reach it over
                // GATT and leave ClickOnce as its last command, while the dryer stays idle.
                host.Send("row 0");
                host.WaitFor("lblName: Washer 1", 10);
                host.Send("tap btnContinue");
                WaitUntil(() => Air.Find(Washer).State == MachineState.Active, 20);
                Assert.Equal((int)EquipmentCommand.ClickOnce, Air.Find(Washer).LastCommand);
                Assert.Equal(MachineState.Idle, Air.Find(Dryer).State);
            }
        }

        [Fact]
        public void PaidStartTurnsNonConnectableMachineActiveByAdvertisement()
        {
            using (var host = StartWithList())
            {
                // Row 1 is the dryer, which cannot be connected, so the start must reach it
                // without a connection, and the washer must stay idle.
                host.Send("row 1");
                host.WaitFor("lblName: Dryer 2", 10);
                host.Send("tap btnContinue");
                WaitUntil(() => Air.Find(Dryer).State == MachineState.Active, 20);
                Assert.Equal(0x77, Air.Find(Dryer).LastValue);
                Assert.Equal(MachineState.Idle, Air.Find(Washer).State);
            }
        }

        [Fact]
        public void DataSecurityRoundTripAndChecksum()
        {
            // The 28 bytes 1 to 28 must change when encrypted. Decode, given a stream positioned
            // at 5, must restore them in place and rewind the stream to 0.
            var advert = Enumerable.Range(1, 28).Select(i => (byte)i).ToArray();
            var data = (byte[])advert.Clone();
            DataSecurity.xor_encrypt_decrypt(data);
            Assert.NotEqual(advert, data);
            var stream = new MemoryStream(data) { Position = 5 };
            DataSecurity.Decode(stream);
            Assert.Equal(0, stream.Position);
            Assert.Equal(advert, data);

            // 0x29B1 is the well-known CRC-16/CCITT-FALSE check value for the ASCII digits 1 to 9.
            Assert.Equal(0x29B1, DataSecurity.Crc16Ccitt(Encoding.ASCII.GetBytes("123456789"), 0, 9));
            var packet = new MemoryStream();
            packet.Write(new byte[14]);
            DataSecurity.Encode(packet, 6, 1, 2);
            DataSecurity.Crc16Ccitt(packet);
            var bytes = packet.ToArray();
            // The 14 written bytes plus 8 from Encode make 22, and the CRC appends 2 more, giving
            // 24. The first two bytes hold 22, the length without the CRC, and the last two hold
            // the CRC of the first 22.
            Assert.Equal(24, bytes.Length);
            Assert.Equal(22, BitConverter.ToUInt16(bytes, 0));
            Assert.Equal(DataSecurity.Crc16Ccitt(bytes, 0, 22), BitConverter.ToUInt16(bytes, 22));
            // The tag must change when its last argument changes from 2 to 3.
            Assert.NotEqual(DataSecurity.Tag(bytes, 6, 8, 1, 2), DataSecurity.Tag(bytes, 6, 8, 1, 3));
        }

        [Fact]
        public async Task RequestWithStaleKeysIsRefused()
        {
            using (var host = StartWithList())
            {
                var eq = Eq(Washer);
                // The probe copies the washer's current keys. After one successful status request,
                // the old keys are put back, so the second request reuses keys the machine has
                // already answered and must be refused.
                var probe = new Equipment.Equipment { RealMAC = eq.RealMAC, Guid = eq.Guid, Key1 = eq.Key1, Key2 = eq.Key2 };
                ulong key1 = probe.Key1, key2 = probe.Key2;
                Assert.True(await EquipmentManager.Inst.UpdateEquipmentStatus(probe));
                Assert.Equal(EquipmentState.Idle, probe.State);
                probe.Key1 = key1;
                probe.Key2 = key2;
                Assert.False(await EquipmentManager.Inst.UpdateEquipmentStatus(probe));
            }
        }

        [Fact]
        public void MachineOutOfRangeIsNoLongerAvailable()
        {
            using (var host = StartWithList())
            {
                var eq = Eq(Dryer);
                Assert.True(EquipmentManager.Inst.IsEquipmentAvailable(eq));
                // Once the dryer leaves radio range, it must become unavailable within 10 seconds
                // and the list must drop to one row.
                Air.SetInRange(Dryer, false);
                WaitUntil(() => !EquipmentManager.Inst.IsEquipmentAvailable(eq), 10);
                host.WaitFor("list devices: 1 rows", 10);
            }
        }

        [Fact]
        public void MoneyRequestKeepsTheFraction()
        {
            var eq = new Equipment.Equipment { Type = EquipmentType.PayMoney, Price = 2.50M };
            // A price of 2.50 must arrive as the 32-bit integer 250 at byte 24, which is in
            // hundredths, so the fraction is kept.
            Assert.Equal(250, BitConverter.ToInt32(eq.GetSendMoneyRequest(), 24));
        }

        // The service page (hidden in the app's menus) opened on the washer and connected.
        static HostRunner ServicePage()
        {
            var host = StartWithList();
            var eq = Eq(Washer);
            // The push runs on the UI thread, and Invoke returns once the push has started. The
            // test then waits for the page header before tapping Connect.
            UiThread.Invoke(() => { host.App.MainPage.Navigation.PushAsync(new ServiceEquipment(eq)); });
            host.WaitFor("== ServiceEquipment", 10);
            host.Send("tap Connect");
            host.WaitFor("lblStatus: Connected", 10);
            return host;
        }

        /// <summary>
        /// Waits up to 30 seconds for an alert's text, then taps its button, which is Ok unless
        /// another is given.
        /// </summary>
        static void Answer(HostRunner host, string text, string button = "Ok")
        {
            host.WaitFor(text, 30);
            host.Send("tap " + button);
        }

        [Fact]
        public void ServiceWriteReadAndPersistOverRestart()
        {
            using (var host = ServicePage())
            {
                host.Send("tap Enable Service");
                Answer(host, "Service menu is active");
                // Writes 40 to the parameter numbered like ClickOnce, then clears the field before
                // reading, so a 40 that shows up must have come from the machine.
                host.Send($"pick piParName {(int)EquipmentCommand.ClickOnce}");
                host.Send("enter edParValue 40");
                host.Send("tap Write Value");
                Answer(host, "Write successful");
                host.Send("enter edParValue 0");
                host.Send("tap Read Value");
                host.WaitFor("edParValue: \"40\"", 10);
                host.Send("tap Save To Flash");
                Answer(host, "Flash Programming successful");
                host.Send("tap Reboot");
                Answer(host, "The device has been restarted");

                // After Save To Flash and a reboot, the page connects again and reads the
                // parameter once more. The value 40 must have survived the restart.
                host.Send("tap Connect");
                host.WaitFor("lblStatus: Connected", 10);
                host.Send("tap Enable Service");
                Answer(host, "Service menu is active");
                host.Send("enter edParValue 0");
                host.Send("tap Read Value");
                host.WaitFor("edParValue: \"40\"", 10);
            }
        }

        [Fact]
        public void FirmwareUpdateRunsToDone()
        {
            using (var host = ServicePage())
            {
                // The first alert's text and its accept button come from the app's Locale, so the
                // test matches whatever language the app uses.
                var lang = TinyIoC.TinyIoCContainer.Current.Resolve<Locale>();
                host.Send("tap Update Firmware");
                Answer(host, lang.alertUpdateFW1, lang.alertAccept);
                Answer(host, "The device restarts with the new firmware.");
                // After the update the washer reports firmware 5, the page ends disconnected, and
                // no busy text is left on the screen.
                Assert.Equal(5, Air.Find(Washer).FirmwareVersion);
                host.WaitFor("lblStatus: Disconnected", 10);
                Assert.DoesNotContain("busy", host.Screen);
            }
        }

        [Fact]
        public void ServiceCommandOutOfRangeAnswersNotConnected()
        {
            using (var host = ServicePage())
            {
                // The washer is taken out of range after connecting, so Enable Service must end
                // with the not-connected message, and the machine must not enter Service.
                Air.SetInRange(Washer, false);
                host.Send("tap Enable Service");
                host.WaitFor("The device is not connected.", 10);
                Assert.NotEqual(MachineState.Service, Air.Find(Washer).State);
            }
        }
    }
}
