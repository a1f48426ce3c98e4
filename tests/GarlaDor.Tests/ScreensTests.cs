/*
 * Drives the app through HostRunner by sending screen commands such as "tap", "row", "pick" and
 * "back", then polling the rendered screen text for what should appear or go away. Tests that need
 * other data change the shared backend's JSON records, the thread culture or Preferences first,
 * and restore them in finally blocks so later tests see the defaults. Demo mode is switched
 * through the overflow menu's switch and turned off again on the way out. The last test skips the
 * screens and parses an equipment record directly to check the opening-hours rule.
 */
using System;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Threading;
using GarlaDor.BLE;
using GarlaDor.Equipment;
using GarlaDor.Host;
using Plugin.DeviceInfo;
using Xamarin.Essentials;
using Xunit;

namespace GarlaDor.Tests
{
    // The screens through the host: the machine list and details, the help popup, the overflow menu's pages,
    // the DEMO switch and the update notice; then the price list and opening-hours rules they rest on.
    public class ScreensTests
    {
        /// <summary>
        /// The counterpart to host.WaitFor: it polls every 50 ms until the text is gone, then
        /// throws a TimeoutException carrying the whole screen once the deadline has passed.
        /// </summary>
        static void WaitGone(HostRunner host, string text, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (host.Screen.Contains(text))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException($"\"{text}\" is still shown:\n{host.Screen}");
                Thread.Sleep(50);
            }
        }

        static void OpenMenuAndTap(HostRunner host, string name)
        {
            // Menu pages are left with "back", so without this wait the overflow tap could reach
            // the page that is still closing.
            host.WaitFor("== EquipmentList");   // the page opened before has gone
            host.Send("tap layoutOverflow");
            host.WaitFor("-- menu --");
            host.Send("tap " + name);
        }

        static void SetDemo(HostRunner host, bool on)
        {
            // Tapping the switch toggles it, so a tap when the manager is already in the wanted
            // mode would flip it the wrong way.
            if (EquipmentManager.Inst.IsInDemoMode == on)
                return;
            // The menu may still be open from an earlier call, and tapping the overflow then is
            // not needed.
            if (!host.Screen.Contains("-- menu --"))
            {
                host.Send("tap layoutOverflow");
                host.WaitFor("-- menu --");
            }
            host.Send("tap swDemo");
            // Waiting for the switch's new state confirms that the toggle took effect before the
            // caller reads the list.
            host.WaitFor("switch swDemo: " + (on ? "on" : "off"));
        }

        [Fact]
        public void TheListShowsTheMachinesInRangeAndARowOpensItsDetails()
        {
            using (var host = HostRunner.Start())
            {
                // Waiting for the second row means both rows are listed before row 0 is checked.
                host.WaitFor("row 1: Dryer 2");
                Assert.Contains("row 0: Washer 1 | 25.00 DKK", host.Screen);
                host.Send("row 0");
                var screen = host.WaitFor("== EquipmentDetails: Buy ==");
                Assert.Contains("label lblName: Washer 1", screen);
                Assert.Contains("label lblPrice: Price", screen);
                Assert.Contains("label txtContinue: Continue", screen);
            }
        }

        [Fact]
        public void TheHelpIconShowsTheTroubleshootingPopupUntilItsOkIsTapped()
        {
            using (var host = HostRunner.Start())
            {
                host.Send("tap layoutHelp");
                var screen = host.WaitFor("-- popup InputAlertDialogBase");
                Assert.Contains("label TitleLabel: Info", screen);
                Assert.Contains("label ContentLabel: Make sure Bluetooth is on", screen);
                host.Send("tap CloseButton");
                WaitGone(host, "-- popup");
            }
        }

        [Fact]
        public void TheOverflowMenuOpensTheCardHistoryAndWebPagesInTheDeviceLanguage()
        {
            // The device culture is da-DK here, so the web pages asserted below are the _da
            // variants.
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("da-DK");
            // The settings page is expected to show this saved number masked down to its last four
            // digits.
            Preferences.Set(Settings.CardEnding, "4111111111111234");
            // The payer is this device's id, so the history page lists the "Screens Washer" entry.
            HostRunner.SharedBackend.State.AddTransaction(new JsonObject
            {
                ["Payer"] = CrossDeviceInfo.Current.Id, ["OrderId"] = "screens-order", ["TransactionId"] = "screens-trans",
                ["EqpName"] = "Screens Washer", ["Price"] = 25M, ["Currency"] = "DKK"
            });
            try
            {
                using (var host = HostRunner.Start())
                {
                    OpenMenuAndTap(host, "lblSettings");
                    host.WaitFor("label lblCardName: **** **** **** 1234");
                    host.Send("tap btnRmvCard");
                    // The card row must be gone from the screen before the preference is checked,
                    // because the removal and the redraw are not synchronous with the tap.
                    WaitGone(host, "**** 1234");
                    Assert.False(Preferences.ContainsKey(Settings.CardEnding));
                    host.Send("back");

                    OpenMenuAndTap(host, "lblHistory");
                    host.WaitFor("Screens Washer");
                    host.Send("back");

                    OpenMenuAndTap(host, "lblAbout");
                    host.WaitFor("webview browser: https://www.appinfo.example/app_texts/product_info_da.html");
                    host.Send("back");

                    OpenMenuAndTap(host, "lblGdpr");
                    host.WaitFor("webview browser: https://www.vendor.example/app_texts/client_gdpr_da.html");
                    host.Send("back");

                    OpenMenuAndTap(host, "lblConditions");
                    var screen = host.WaitFor("webview browser: https://www.vendor.example/app_texts/venue_conditions_da.html");
                    Assert.Contains("label lblVersion: Version: " + global::Version.Plugin.CrossVersion.Current.Version, screen);
                }
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
                Preferences.Remove(Settings.CardEnding);
            }
        }

        [Fact]
        public void TheDemoSwitchListsTheBackendsDemoUnitsInsteadOfTheRadiosMachines()
        {
            using (var host = HostRunner.Start())
            {
                host.WaitFor("row 0: Washer 1");
                try
                {
                    // The finally block turns demo mode off even when an assert fails, so later
                    // tests still list the radio's machines.
                    SetDemo(host, true);
                    var screen = host.WaitFor("row 1: Demo Dryer");
                    Assert.Contains("row 0: Demo Washer", screen);
                    Assert.DoesNotContain("Washer 1", screen);
                }
                finally
                {
                    SetDemo(host, false);
                }
                host.WaitFor("row 0: Washer 1");
            }
        }

        [Fact]
        public void AnUpdateNoticeWithItsLinkIsShownAtStartWhenTheBackendAsksForANewerVersion()
        {
            var record = HostRunner.SharedBackend.State.Data["application"];
            var saved = record.DeepClone();
            // A major version of 999 is above any real app version, so the start-up check asks for
            // an update.
            record["CheckVersion"] = true;
            record["VerMajor"] = 999;
            record["UpdateLinkUrl"] = "https://store.example/garlador";
            try
            {
                using (var host = HostRunner.Start())
                {
                    var screen = host.WaitFor("-- popup InputAlertDialogBase");
                    Assert.Contains("label TitleLabel: New version", screen);
                    Assert.Contains("label ContentLabel: A new version of the app is available.", screen);
                    Assert.Contains("label LinkLabel: Update", screen);
                    host.Send("tap LinkLabel");
                    // The "[open]" line shows that the link was handed to the platform's opener
                    // rather than to an in-app page.
                    host.WaitFor("[open] https://store.example/garlador");
                }
            }
            finally
            {
                HostRunner.SharedBackend.State.Data["application"] = saved;
            }
        }

        // Runs the app under en-US in demo mode, with the backend's records of the two demo units changed as given.
        static void WithDemoUnits(Action<JsonNode, JsonNode> change, Action<HostRunner> job)
        {
            // Uses en-US so prices print with a decimal point. The first record is passed to
            // change as the washer and the second as the dryer.
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
            var equipments = HostRunner.SharedBackend.State.Data["equipments"].AsObject();
            var saved = new[] { equipments["000000000006"].DeepClone(), equipments["000000000007"].DeepClone() };
            change(equipments["000000000006"], equipments["000000000007"]);
            try
            {
                using (var host = HostRunner.Start())
                {
                    try
                    {
                        SetDemo(host, true);
                        job(host);
                    }
                    finally
                    {
                        // Demo mode is cleared on the manager directly, without going through the
                        // screen, so it is reset whatever state the page is in.
                        EquipmentManager.Inst.IsInDemoMode = false;
                    }
                }
            }
            finally
            {
                // Restores the culture and both demo records even if the host fails to start.
                CultureInfo.DefaultThreadCurrentCulture = culture;
                equipments["000000000006"] = saved[0];
                equipments["000000000007"] = saved[1];
            }
        }

        static void DecimalPriceList(JsonNode unit)
        {
            // Opening and closing both at "00:00" count as open all day, as the first case of the
            // opening-hours test shows, so the unit is never closed during the test.
            unit["Type"] = (int)EquipmentType.ClickOnceTime;
            unit["PriceList"] = "1.50,2.00";
            unit["Price"] = 1.5;
            unit["OpeningTime"] = "00:00";
            unit["ClosingTime"] = "00:00";
        }

        [Fact]
        public void ASingleMachineIsShownInDetailWithItsPriceListReadWithDecimalPoints()
        {
            WithDemoUnits((washer, dryer) =>
            {
                DecimalPriceList(washer);
                // With one machine, the list page shows that machine in detail itself, so the
                // screen keeps the EquipmentList header but also carries the name label and the
                // price picker.
                washer["EquipmentCount"] = 1;
            }, host =>
            {
                // The picker prints its selection followed by all its options in parentheses.
                // "1.50" proves that the string "1.50,2.00" was read as one and a half rather than
                // as 150.
                var screen = host.WaitFor("picker pickerPrice: 1.50 (1.50 | 2.00)");
                Assert.StartsWith("== EquipmentList", screen);
                Assert.Contains("label lblName: Demo Washer", screen);
            });
        }

        [Fact]
        public void TheDetailsPageReadsThePriceListWithDecimalPoints()
        {
            WithDemoUnits((washer, dryer) => DecimalPriceList(dryer), host =>
            {
                host.WaitFor("row 1: Demo Dryer");
                host.Send("row 1");
                host.WaitFor("picker pickerPrice: 1.50 (1.50 | 2.00)");
            });
        }

        // A picked amount above the price cap is cut to the cap, which is not in the list: the picker keeps a selection,
        // so Continue works again.
        [Fact]
        public void AfterAnAmountAboveThePriceCapContinueWorksAgain()
        {
            // With no saved default payment method and a credit of 0, Continue is expected to open
            // the PaymentSelector page.
            Preferences.Remove(Settings.DefaultPayment);
            WithDemoUnits((washer, dryer) =>
            {
                dryer["Type"] = (int)EquipmentType.PayMoney;
                // 150 is the amount above the cap that, per this test's comment, gets cut to a
                // value not in the list.
                dryer["PriceList"] = "50,150";
                dryer["Price"] = 50;
                dryer["OpeningTime"] = "00:00";
                dryer["ClosingTime"] = "00:00";
            }, host =>
            {
                host.Backend.State.SetCredit(CrossDeviceInfo.Current.Id, 1, 0);
                host.WaitFor("row 1: Demo Dryer");
                host.Send("row 1");
                host.WaitFor("picker pickerPrice: 50 (50 | 150)");
                Thread.Sleep(1000);  // the page reads the credit first, as a user sees it
                // Index 1 picks 150.
                host.Send("pick pickerPrice 1");
                host.Send("tap btnContinue");
                host.WaitFor("== PaymentSelector");
                host.Send("back");
                host.WaitFor("== EquipmentDetails");
                // The check is this second Continue: it must open the selector again after the
                // amount was cut.
                host.Send("tap btnContinue");
                host.WaitFor("== PaymentSelector");
                host.Send("back");
            });
        }

        [Fact]
        public void AMachineIsOpenWithinItsOpeningHoursAtTheServersLocalTime()
        {
            // Builds a record whose server clock reads 12:00 local time on day 20000 after the
            // epoch, then reports whether the parsed equipment counts as open.
            bool OpenAtNoon(string opening, string closing, double utcOffsetHours = 0)
            {
                var record = HostRunner.SharedBackend.State.Equipment("A00000000001");
                record["OpeningTime"] = opening;
                record["ClosingTime"] = closing;
                // 12:00 at the server: its UTC time plus its offset from UTC.
                record["ServerTimeUtc"] = 20000 * 86400.0 + 12 * 3600 - utcOffsetHours * 3600;
                record["ServerTimeUtcOffset"] = utcOffsetHours * 3600;
                var eq = new Equipment.Equipment { RealMAC = new BLEAddress("A00000000001") };
                // ParseProperties receives the same {"equipments":[record]} shape the backend
                // sends, and must accept it.
                Assert.True(eq.ParseProperties(new JsonObject { ["equipments"] = new JsonArray(record) }.ToJsonString()));
                return eq.EquipmentOpen;
            }

            Assert.True(OpenAtNoon("00:00", "00:00"));
            Assert.True(OpenAtNoon("08:00", "18:00"));
            // Noon is before a 12:30 opening.
            Assert.False(OpenAtNoon("12:30", "18:00"));
            // At exactly the closing time the machine is already closed.
            Assert.False(OpenAtNoon("08:00", "12:00"));
            // Opening after closing wraps past midnight: from 20:00 to 12:30 the next day includes
            // noon.
            Assert.True(OpenAtNoon("20:00", "12:30"));
            // A span from 20:00 to 10:00 ends before noon.
            Assert.False(OpenAtNoon("20:00", "10:00"));
            // The 11:30 opening is compared with the server's local noon, not with 10:00 UTC.
            Assert.True(OpenAtNoon("11:30", "18:00", 2));
        }
    }
}
