/*
 * Provides a Xamarin.Forms service page for one BLE equipment item. From it a user can connect and
 * disconnect, switch the device's service menu on and off, and read or write parameters picked
 * from a list of every EquipmentCommand name. The user can also save values to flash, reboot, jump
 * to the bootloader and run firmware or bootloader updates. Each action shows a busy overlay
 * through SetBusy, sends one command through _eq.SetCommand (directly or via ServiceTransaction),
 * hides the overlay and then decodes the returned uint. Updates download an image into a temporary
 * file and hand OAD_UpdateInfo to the equipment as a progress callback, which drives the overlay
 * until the status reports DONE.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Version.Plugin;
using GarlaDor.Equipment;

using Device = Xamarin.Forms.Device;

namespace GarlaDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceEquipment : CustomContentPage
    {
        /// <summary>
        /// The equipment this page controls; its Guid is the key for every BLEManager disconnect
        /// made from this page.
        /// </summary>
        private GarlaDor.Equipment.Equipment _eq;
        /// <summary>
        /// Resolved from the TinyIoC container when the page is built; supplies the localized
        /// strings used by both update disclaimers and the download error alert.
        /// </summary>
        private Locale lang = TinyIoC.TinyIoCContainer.Current.Resolve<Locale>();

        /// <summary>
        /// Takes the equipment to service; the Back override below is installed only when
        /// EnableBackButtonOverride is true.
        /// </summary>
        public ServiceEquipment(GarlaDor.Equipment.Equipment eq)
        {
            // Save the parameters in internal fields
            _eq = eq;
            
            // Must run before PopulateParNames and the SelectedIndex assignment, because piParName
            // is created by the XAML this call loads.
            InitializeComponent();

            // Populate the list of parameter names
            PopulateParNames();

            // Set the selected picker item to the first in the list
            piParName.SelectedIndex = 0;

            // Tell the framework to call a custom handler when the Back button is pressed
            if (EnableBackButtonOverride)
            {
                // Pressing Back first drops the BLE link to this equipment and then pops the page.
                CustomBackButtonAction = (async () =>
                {
                    // Disconnect
                    GarlaDor.BLE.BLEManager.Inst.Disconnect(_eq.Guid);
                    // Go to previous page.
                    await Navigation.PopAsync();
                });
            }

        }

        private void PopulateParNames()
        {
            // Items are the enum names in declaration order, so the read and write handlers can
            // turn the selected text back into an EquipmentCommand with Enum.TryParse.
            foreach (var name in Enum.GetNames(typeof(EquipmentCommand)))
                piParName.Items.Add(name);
        }

        /// <summary>
        /// The busy flag toggles the background, activity indicator and both labels together, while
        /// cancel controls the Cancel button on its own. Callers therefore pass false for cancel
        /// when they hide the overlay.
        /// </summary>
        private void SetBusy(bool busy, string msg1, string msg2, bool cancel)
        {             
            // Set the visibility of the background
            actIndBackground.IsVisible = busy;

            // Set the visibility of the progress bar
            actInd.IsVisible = busy;
            // Start or stop the progress bar animation
            actInd.IsRunning = busy;

            // Set the visibility of the labels
            lblMsg1.IsVisible = busy;
            lblMsg2.IsVisible = busy;

            // Set the visibility of the cancel button
            btnCancel.IsVisible = cancel;

            // Set the messages
            lblMsg1.Text = msg1;
            lblMsg2.Text = msg2;
        }

        private async void btnConnect_Clicked(object sender, EventArgs e)
        {

            // Connect is the only direct command that shows the Cancel button; btnCancel_Clicked
            // disconnects the device.
            SetBusy(true, "Connecting", "Please wait...", true);

            var conn_result = await _eq.Connect();

            switch (conn_result)
            {
                case EquipmentProtocol.CONNECT_RESULT.SUCCESS:
                    lblStatus.Text = "Connected";
                    break;
                case EquipmentProtocol.CONNECT_RESULT.INCOMPAT_FW:
                    lblStatus.Text = "Incompatible Firmware";
                    break;
                case EquipmentProtocol.CONNECT_RESULT.NOT_FOUND:
                    lblStatus.Text = "Device not found";
                    break;
                // This result shows the same text as the default branch.
                case EquipmentProtocol.CONNECT_RESULT.ALLOW_BL_UPD_FAIL:
                    lblStatus.Text = "Unknown fail";
                    break;
                default:
                    lblStatus.Text = "Unknown fail";
                    break;
            }

            SetBusy(false, "", "", false);

        }

        private void btnDisconnect_Clicked(object sender, EventArgs e)
        {
            // When the equipment is not Connectable, nothing happens and the status label keeps
            // its old text.
            if (_eq.Connectable)
            {
                GarlaDor.BLE.BLEManager.Inst.Disconnect(_eq.Guid);
                lblStatus.Text = "Disconnected";
            }
        }

        private async void btnGoToBL_Clicked(object sender, EventArgs e)
        {

            SetBusy(true, "Jumping to Bootloader", "Please wait...", false);

            // Results 0, 1 and 2 count as failure; only values above 2 mean the jump was accepted.
            bool result = await _eq.SetCommand(EquipmentCommand.GOTO_BOOTLOADER, 0) > 2;

            SetBusy(false, "", "", false);

            switch (result)
            {
                case true:
                    lblStatus.Text = "Disconnected";
                    // On success the status label is updated and the link is dropped before the
                    // alert is shown.
                    GarlaDor.BLE.BLEManager.Inst.Disconnect(_eq.Guid);
                    await DisplayAlert("Info", "The device has jumped to Bootloader, reboot in 5s.\nThis operation is not cancelable.", "Ok");
                    break;
                default:
                    await DisplayAlert("Error", "The device failed to jump to Bootloader.", "Ok");
                    break;
            }

        }

        /// <summary>
        /// Wraps SetCommand in the busy overlay without a Cancel button and returns the raw result,
        /// so each caller can decode the low codes its own way.
        /// </summary>
        async Task<uint> ServiceTransaction(EquipmentCommand cmd, uint value)
        {

            SetBusy(true, "Transaction in progress", "Please wait...", false);

            // Send the command
            uint result = await _eq.SetCommand(cmd, value);

            SetBusy(false, "", "", false);

            // Return the result
            return result;
        }

        private async void btnServiceOn_Clicked(object sender, EventArgs e)
        {

            // 0 means not connected and 1 means the menu is inactive; any other value, 2 included,
            // is reported as active.
            uint result = await ServiceTransaction(EquipmentCommand.SERVICE_ON, 0);

            switch (result)
            {
                case 0:
                    await DisplayAlert("Error", "The device is not connected.\nCheck the connection and try again.", "Ok");
                    break;
                case 1:
                    await DisplayAlert("Information", "Service menu is NOT active.\nTo activate, go to Settings on the equipment\npress Service button.", "Ok");
                    break;
                default:
                    await DisplayAlert("Information", "Service menu is active.\nSwitch to a service menu on the equipment\nand then press the Update button.", "Ok");
                    break;
            }
        }

        private async void btnServiceOff_Clicked(object sender, EventArgs e)
        {
            // Only 0 is treated as an error here; every other result is shown as a successful
            // disable.
            uint result = await ServiceTransaction(EquipmentCommand.SERVICE_OFF, 0);

            switch (result)
            {
                case 0:
                    await DisplayAlert("Error", "The device is not connected.\nCheck the connection and try again.", "Ok");
                    break;
                default:
                    await DisplayAlert("Confirmation", "The service menu has been disabled.", "Ok");
                    break;
            }
        }

        private async void btnAllowBLUpd_Clicked(object sender, EventArgs e)
        {
            #region Disclaimer for update
            // Uses the same disclaimer as UpdateFirmware; choosing Cancel returns before any
            // command is sent.
            string Title = lang.alertWarning;
            string Message = $"{lang.alertUpdateFW1}\n{lang.alertUpdateFW2}\n{lang.alertUpdateFW3}";
            string Accept = lang.alertAccept;
            string Cancel = lang.alertCancel;

            bool choice_result = await DisplayAlert(Title, Message, Accept, Cancel);

            //If the user decides to cancel, then return
            if (choice_result.Equals(false)) return;

            #endregion


            // As with SERVICE_OFF, only a result of 0 is reported as a failure.
            uint result = await ServiceTransaction(EquipmentCommand.ALLOW_BL_UPDATE, 0);

            switch (result)
            {
                case 0:
                    await DisplayAlert("Error", "The device is not connected.\nCheck the connection and try again.", "Ok");
                    break;
                default:
                    await DisplayAlert("Confirmation", "The device is now bootloader.", "Ok");
                    break;
            }
        }

        /// <summary>
        /// Calls UpdateFirmware with imgA set to true.
        /// </summary>
        private void btnUpdateBL_Clicked(object sender, EventArgs e)
        {
            // Update bootloader = bypass compatibility check
            UpdateFirmware(true);
        }

        private async void btnReadVal_Clicked(object sender, EventArgs e)
        {
            // Convert the selected value of the Picker back to the enum type
            EquipmentCommand parCode;
            try
            {
                // With nothing selected, SelectedItem is null and ToString throws; the catch
                // handles that and a failed parse the same way, by returning silently.
                if (!Enum.TryParse(piParName.SelectedItem.ToString(), out parCode)) throw new Exception();
            }
            catch
            {
                // If the user attempts to run the command while the picker is empty, return
                return;
            }

            // The READ command carries the parameter's enum value, cast to UInt16, as its
            // argument. Results 0, 1 and 2 are error codes, and any larger result is written into
            // edParValue as the parameter's value.
            uint result = await ServiceTransaction(EquipmentCommand.READ, (UInt16)parCode);

            switch (result)
            {
                case 0:
                    await DisplayAlert("Error", "The device is not connected.\nCheck the connection and try again.", "Ok");
                    break;
                case 1:
                    await DisplayAlert("Error", "Service menu is not active.\nCheck to see if in service menu and then try again.", "Ok");
                    break;
                case 2:
                    await DisplayAlert("Error", "Command not supported", "Ok");
                    break;
                default:
                    edParValue.Text = result.ToString();
                    break;
            }
        }

        private async void btnWriteVal_Clicked(object sender, EventArgs e)
        {
            // Convert the selected value of the Picker and the Entry back to the actual types
            EquipmentCommand parCode;
            UInt32 parValue;
            try
            {
                if (!Enum.TryParse(piParName.SelectedItem.ToString(), out parCode)) throw new Exception();
                // Empty, negative or non-numeric text fails UInt32.TryParse, so the handler
                // returns without sending anything.
                if (!UInt32.TryParse(edParValue.Text, out parValue)) throw new Exception();
            }
            catch
            {
                // If the user attempts to run the command while either entry is empty, return
                return;
            }

            SetBusy(true, "Write in progress", "Please wait...", false);

            // Shifting binds tighter than OR, so the code fills the top byte and parValue is ORed
            // below it. For example, code 3 and value 100 give 0x03000064, which is 50331748. As
            // with the other commands, success means a result above 2.
            bool result = await _eq.SetCommand(EquipmentCommand.WRITE, (UInt32)parCode << 24 | parValue) > 2;

            SetBusy(false, "", "", false);

            // Decode the result
            if (result == true)
            {
                await DisplayAlert("Information", "Write successful", "Ok");
            }
            else
            {
                await DisplayAlert("Error", "Write failed", "Ok");
            }
        }

        private async void btnPersist_Clicked(object sender, EventArgs e)
        {
            SetBusy(true, "Flash Programming in progress", "Please wait...", false);

            // Sends PERSIST with no argument; a result above 2 is reported as a successful flash
            // write.
            bool result = await _eq.SetCommand(EquipmentCommand.PERSIST, 0) > 2;

            SetBusy(false, "", "", false);

            // Decode the result
            if (result == true)
            {
                await DisplayAlert("Information", "Flash Programming successful", "Ok");
            }
            else
            {
                await DisplayAlert("Error", "Flash Programming failed", "Ok");
            }

        }

        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            // Dropping the link is the only cancel action; any operation waiting on the device
            // sees the disconnection through its own result or callback.
            GarlaDor.BLE.BLEManager.Inst.Disconnect(_eq.Guid);
        }

        /// <summary>
        /// Called by FirmwareUpdateImage for each progress report. Each report refreshes the
        /// overlay with the two messages and shows the Cancel button only when ErrorCode differs
        /// from ERR_SUCCESS. On DONE the overlay is hidden, the device is disconnected and Message2
        /// is shown as the final outcome.
        /// </summary>
        private async void OAD_UpdateInfo(BLE.BLEGattClient.ProgInfo pi)
        {
            SetBusy(true, pi.Message1, pi.Message2, pi.ErrorCode != (uint)BLE.BLEGattClient.ProgInfo.STATUS.ERR_SUCCESS);

            if (pi.Status == (uint)BLE.BLEGattClient.ProgInfo.STATUS.DONE)
            {
                SetBusy(false, "", "", false);
                lblStatus.Text = "Disconnected";
                GarlaDor.BLE.BLEManager.Inst.Disconnect(_eq.Guid);
                await DisplayAlert("Information", pi.Message2, "Ok");
            }
        }

        private void btnUpdFW_Clicked(object sender, EventArgs e)
        {
            // Update firmware = NO bypass of compatibility check
            UpdateFirmware(false);
        }

        private async void btnReboot_Clicked(object sender, EventArgs e)
        {

            SetBusy(true, "Rebooting", "Please wait...", false);

            // Same decoding as the bootloader jump: a result above 2 means the reset was accepted,
            // and the link is then dropped.
            bool result = await _eq.SetCommand(EquipmentCommand.HW_RESET, 0) > 2;

            SetBusy(false, "", "", false);

            switch (result)
            {
                case true:
                    lblStatus.Text = "Disconnected";
                    GarlaDor.BLE.BLEManager.Inst.Disconnect(_eq.Guid);
                    await DisplayAlert("Information", "The device has been restarted.\nReconnect after 5s.", "Ok");
                    break;
                default:
                    await DisplayAlert("Error", "The device failed to restart.", "Ok");
                    break;
            }
        }

        /// <summary>
        /// imgA is true from the bootloader button and false from the firmware button. The same
        /// flag is passed to both OADImage.Download and FirmwareUpdateImage.
        /// </summary>
        private async void UpdateFirmware(bool imgA)
        {
            #region Disclaimer for update
            string Title = lang.alertWarning;
            string Message = $"{lang.alertUpdateFW1}\n{lang.alertUpdateFW2}\n{lang.alertUpdateFW3}";
            string Accept = lang.alertAccept;
            string Cancel = lang.alertCancel;

            bool choice_result = await DisplayAlert(Title, Message, Accept, Cancel);

            //If the user decides to cancel, then return
            if (choice_result.Equals(false)) return;

            #endregion

            // Create a file to hold the temporary image
            OADImage.TmpFile tmp_file = new OADImage.TmpFile();

            // If the temporary file cannot be created, the method ends without a message and no
            // download is attempted.
            if (await tmp_file.CreateAsync())
            {

                // Download the new image
                switch (await OADImage.Download(imgA, tmp_file))
                {

                    // The label is set to Disconnected only when FirmwareUpdateImage returns true;
                    // a false result leaves the status unchanged.
                    case OADImage.DWN_RESULT.SUCCESS:

                        // Image is downloaded and it's valid
                        if (await _eq.FirmwareUpdateImage(tmp_file, imgA, OAD_UpdateInfo))
                        {
                            // Update successful. The device will be disconnected soon
                            lblStatus.Text = "Disconnected";
                        }

                        break;

                    // Any download result other than SUCCESS shows the localized update error, and
                    // the device is not touched.
                    default:

                        await DisplayAlert(lang.alertUpdateFWErr, lang.alertUpdateFWErrMsg, lang.alertOk);
                        break;
                }
                // Runs after either branch of the switch, but only when the temporary file was
                // created.
                tmp_file.Cleanup();

            }

        }
    }
}
