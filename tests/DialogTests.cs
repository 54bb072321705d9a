/*
 * Runs the connector, interface, WLAN, settings, options, Bluetooth and tag-buffer dialogs of the
 * library and SMan the way their programs open them, against the device answering on the loopback
 * address or against files of command and reply lines. Each test passes a callback to new Ui(...)
 * that checks the form it is given, returns false while that form is not yet in the state it waits
 * for, and returns true once it has acted. Message boxes are answered through Confirm and their
 * texts collected in _messages, so tests can assert which messages appeared and in what order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using FenveLix;
using LibBtBase;
using Quabera;
using SMan;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The connector, the settings dialogs and the pickers, as their programs open them.
    /// </summary>
    [Collection("stand-in")]
    public class DialogTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with an empty list.
        /// </summary>
        private readonly List<string> _messages = new List<string>();

        /// <summary>
        /// Treats a form for which Ui.MessageText gives text as a message box: records the text and
        /// answers Yes. Returns false for any other form, so callers can chain their own handling
        /// after it with ||.
        /// </summary>
        private bool Confirm(Form form)
        {
            if (Ui.MessageText(form) == null) return false;
            _messages.Add(Ui.MessageText(form));
            form.DialogResult = DialogResult.Yes;
            return true;
        }

        /// <summary>
        /// Presses the given connector button once discovery lists the stand-in.
        /// </summary>
        private static Func<Form, bool> Press(string button)
        {
            // The callback returns false until ReaderList holds a Device at the loopback address
            // and flowLayoutPanel1 is enabled; list?. covers forms without a ReaderList, such as
            // message boxes.
            return form =>
            {
                var list = Ui.Get<ListBox>(form, "ReaderList");
                var standIn = list?.Items.Cast<Device>().FirstOrDefault(d => IPAddress.Loopback.Equals(d.Address));
                if (standIn == null || !Ui.Get<FlowLayoutPanel>(form, "flowLayoutPanel1").Enabled) return false;
                list.SelectedItem = standIn;
                Ui.Get<Button>(form, button).PerformClick();
                return true;
            };
        }

        /// <summary>
        /// Starts from no device and an unknown type, shows every button, and passes null so that
        /// no init strategy is removed.
        /// </summary>
        private static Reader Connector(string button, ref DialogResult result, ref StxEtxError error, GlobalSettings settings)
        {
            var type = ConnectionType.Unknown;
            Device device = null;
            using (new Ui(Press(button)))
                return UiUtil.DisplayConnector(ref type, ref settings, ref device, ref error, ref result, false, true, true, true, null);
        }

        [Fact]
        public void ConnectorOpensForConnectAndTerminalAndNothingOnCancel()
        {
            var result = DialogResult.None;
            var error = StxEtxError.None;
            var settings = new GlobalSettings { initStrategy = InitStrategy.DetectCurrent };
            // Connect initialises the reader, so NoInit is false and no error is recorded.
            Reader reader = Connector("ButtonConnect", ref result, ref error, settings);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("SIR5000", reader.Name);
            Assert.False(reader.NoInit);
            Assert.Equal(StxEtxError.None, error);
            reader.Close();

            // Terminal returns Yes and a reader that is connected but opened without
            // initialisation.
            reader = Connector("ButtonTerminal", ref result, ref error, settings);
            Assert.Equal(DialogResult.Yes, result);
            Assert.True(reader.NoInit && reader.IsConnected);
            reader.Close();

            Assert.Null(Connector("ButtonCancel", ref result, ref error, settings));
            Assert.Equal(DialogResult.Cancel, result);
        }

        [Fact]
        public void ConnectorTakesATypedAddress()
        {
            var type = ConnectionType.Unknown;
            var settings = new GlobalSettings();
            Device device = null;
            var error = StxEtxError.None;
            var result = DialogResult.None;
            using (new Ui(form =>
            {
                var address = Ui.Get<ButtonTextBox>(form, "ButtonTextBoxIpAdr");
                if (address == null) return false;
                // The callback can run several times for the same form; the address is typed only
                // while the box is still empty.
                if (address.Text == "")
                {
                    // Calls the form's ShowManualEnterIpAdr_Click handler with the label as
                    // sender, the same call a click on that label would make.
                    Ui.Call(form, "ShowManualEnterIpAdr_Click", Ui.Get<Label>(form, "ShowManualEnterIpAdr"), EventArgs.Empty);
                    address.Text = "127.0.0.1";
                }
                if (!Ui.Get<Button>(form, "ButtonConnect").Enabled) return false;
                Ui.Get<Button>(form, "ButtonConnect").PerformClick();
                return true;
            }))
            {
                Reader reader = UiUtil.DisplayConnector(ref type, ref settings, ref device, ref error, ref result, false, true, true, true, null);
                Assert.Equal("SIR5000", reader.Name);
                reader.Close();
            }
            // The connection type comes back through the ref argument, taken from the chosen
            // device.
            Assert.Equal(ConnectionType.TcpIp, type);
        }

        [Fact]
        public void ConnectorForgetsAClearedAddress()
        {
            // Serial, USB and Bluetooth discovery are off, so only network discovery fills the
            // list.
            var connector = new Quabera.DiscoveryForm { DiscoverSerial = false, DiscoverUsb = false, DiscoverBluetooth = false };
            using (new Ui(form =>
            {
                var list = Ui.Get<ListBox>(form, "ReaderList");
                var standIn = list?.Items.Cast<Device>().FirstOrDefault(d => IPAddress.Loopback.Equals(d.Address));
                if (standIn == null || !Ui.Get<FlowLayoutPanel>(form, "flowLayoutPanel1").Enabled) return false;
                list.SelectedItem = standIn;
                Ui.Call(form, "ShowManualEnterIpAdr_Click", Ui.Get<Label>(form, "ShowManualEnterIpAdr"), EventArgs.Empty);
                var address = Ui.Get<ButtonTextBox>(form, "ButtonTextBoxIpAdr");
                // A different address is typed and confirmed with the box's own button while the
                // discovered device stays selected.
                address.Text = "127.0.0.2";
                address.Button.PerformClick();
                Ui.Get<Button>(form, "ButtonConnect").PerformClick();
                return true;
            }))
            {
                connector.ShowDialog();
            }
            Assert.Equal("STANDIN-0001", connector.Device.Name);
        }

        [Fact]
        public void SettingsAreKeptBetweenRuns()
        {
            // A fresh GUID gives a registry key that does not exist yet, so the first load has to
            // return the default passed in.
            string app = "Test" + Guid.NewGuid().ToString("N");
            Assert.Equal(InitStrategy.AssumeSelected, UiUtil.LoadGlobalSettings(app, InitStrategy.AssumeSelected, true).initStrategy);
            UiUtil.SaveGlobalSettings(new GlobalSettings { initStrategy = InitStrategy.DetectCurrent, Baudrate = 57600, DiscoverSerial = false }, app);
            // After the save, the stored values win over the defaults given here.
            GlobalSettings loaded = UiUtil.LoadGlobalSettings(app, InitStrategy.AssumeSelected, true);
            Assert.Equal(InitStrategy.DetectCurrent, loaded.initStrategy);
            Assert.Equal(57600, loaded.Baudrate);
            Assert.False(loaded.DiscoverSerial);
        }

        [Fact]
        public void InterfaceSettingsAreShownCommittedAndTheReaderComesBack()
        {
            var settings = new GlobalSettings();
            var device = StandInFixture.Discover();
            var reader = new Reader(device);
            var shown = new List<string>();
            using (new Ui(form =>
            {
                // Any form other than the visible InterfaceForm is either a message box, answered
                // by Confirm, or a connector, on which Connect is pressed once the device is
                // listed.
                if (!(form is InterfaceForm) || !form.Visible) return Confirm(form) || Press("ButtonConnect")(form);
                // The fields are recorded only once; later calls for this form return false.
                if (shown.Count > 0) return false;
                foreach (string box in new[] { "IPTextBox", "NetmaskTextBox", "GatewayTextBox", "PortTextBox" })
                    shown.Add(Ui.Get<TextBox>(form, box).Text);
                // Ethernet is configured while the wireless mode is Off
                shown.Add(Ui.Get<GroupBox>(form, "NetworkGroupBox").Visible.ToString());
                // Calls the private FillUiWithNetworkSettings overload that takes a
                // NetworkInterfaceConfig, passing null, before OK is pressed.
                typeof(InterfaceForm).GetMethod("FillUiWithNetworkSettings", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(NetworkInterfaceConfig) }, null).Invoke(form, new object[] { null });
                Ui.Get<Button>(form, "OkButton").PerformClick();
                return true;
            }))
            {
                Assert.Equal(DialogResult.OK, InterfaceForm.ShowDialogAndUpdateReader(ref settings, ref reader, ref device));
            }
            // The four text fields in order, then the visibility of the network group.
            Assert.Equal(new[] { "192.168.1.50", "255.255.255.0", "192.168.1.1", "10001", "True" }, shown);
            // The reader passed by ref has to be connected when the dialog returns.
            Assert.True(reader.IsConnected);
            reader.Close();
        }

        [Fact]
        public void InterfaceSettingsOpenForAReaderMadeFromAnAddress()
        {
            var settings = new GlobalSettings();
            // A reader made from an address string, with no Device, still opens the dialog;
            // cancelling leaves it connected.
            var reader = new Reader("127.0.0.1");
            Device device = null;
            using (new Ui(form =>
            {
                if (!(form is InterfaceForm) || !form.Visible) return false;
                Ui.Get<Button>(form, "IForm_CancelButton").PerformClick();
                return true;
            }))
            {
                Assert.Equal(DialogResult.Cancel, InterfaceForm.ShowDialogAndUpdateReader(ref settings, ref reader, ref device));
            }
            Assert.True(reader.IsConnected);
            reader.Close();
        }

        /// <summary>
        /// A USB reader on the simulator with the stand-in's data changed by the given lines.
        /// </summary>
        private static Reader SimulatedReader(params string[] lines)
        {
            // The lines go to StandInFixture.DataWith, and its result becomes the port of a USB
            // device.
            return new Reader(new Device { Port = StandInFixture.DataWith(lines), Type = ConnectionType.Usb });
        }

        [Fact]
        public void InterfaceSettingsTellInvalidAndUnsavedSettings()
        {
            var settings = new GlobalSettings();
            Device device = null;
            // WiFi only, in WiFi Client mode, and no setting can be written
            var reader = SimulatedReader("102906\t10290012", "10A003\t10A002", "102B*");
            // clicks counts buttons pressed; the callback acts only while clicks is at most the
            // number of messages recorded, so each press has to bring a message before the next
            // one.
            int clicks = 0;
            using (new Ui(form =>
            {
                if (Confirm(form)) return true;
                if (!(form is InterfaceForm) || clicks > _messages.Count || !Ui.Get<FlowLayoutPanel>(form, "flowLayoutPanel").Enabled) return false;
                Ui.Get<RadioButton>(form, "StaticRadioButton").Checked = true;
                // clicks 0 and 1 press OK, first with an address that is not valid and then with a
                // valid one, giving the two messages asserted below; clicks 2 presses Cancel.
                Ui.Get<TextBox>(form, "IPTextBox").Text = _messages.Count == 0 ? "192.168.1.x" : "192.168.1.60";
                // the message box opens after this answer
                form.BeginInvoke((MethodInvoker)Ui.Get<Button>(form, clicks++ < 2 ? "OkButton" : "IForm_CancelButton").PerformClick);
                return true;
            }))
            {
                Assert.Equal(DialogResult.Cancel, InterfaceForm.ShowDialogAndUpdateReader(ref settings, ref reader, ref device));
            }
            Assert.Equal("At least one field contains an invalid value!", _messages[0]);
            Assert.StartsWith("Saving settings failed", _messages[1]);

            // a reader in WiFi Access Point mode
            reader = SimulatedReader("102906\t10290012", "10A003\t10A003");
            using (new Ui(form =>
            {
                // In Access Point mode the dialog only has to open and cancel.
                if (!(form is InterfaceForm) || !form.Visible) return false;
                Ui.Get<Button>(form, "IForm_CancelButton").PerformClick();
                return true;
            }))
            {
                Assert.Equal(DialogResult.Cancel, InterfaceForm.ShowDialogAndUpdateReader(ref settings, ref reader, ref device));
            }
        }

        [Fact]
        public void WlanIsScannedTestedAndSelected()
        {
            // A single data line answers the connection test; its reply also gives the IP address
            // asserted at the end.
            var reader = SimulatedReader("10A303LAB06SECRET\t10A3001C0A80164FFFFFF00C0A80101");
            var wlan = new WlanForm(reader);
            bool tested = false;
            using (new Ui(form =>
            {
                if (Confirm(form)) return true;
                if (form != wlan || Ui.Get<ListBox>(form, "SsidListBox").Items.Count == 0) return false;
                if (!tested)
                {
                    Ui.Get<ListBox>(form, "SsidListBox").SelectedItem = "lab";
                    Ui.Get<TextBox>(form, "PasswordTextBox").Text = "secret";
                    // the test opens a message box, so it runs after this answer
                    form.BeginInvoke((MethodInvoker)Ui.Get<Button>(form, "TestConnectionButton").PerformClick);
                    return tested = true;
                }
                // After the test click, OK is pressed only once the test's message has been
                // recorded.
                if (_messages.Count == 0) return false;
                Ui.Get<Button>(form, "OkButton").PerformClick();
                return true;
            }))
            {
                Assert.Equal(DialogResult.OK, wlan.ShowDialog());
            }
            // The test's result is the only message.
            Assert.Equal(new[] { "Successfull!" }, _messages);
            Assert.Equal("lab", wlan.SelectedWlanSsid);
            Assert.Equal("secret", wlan.WlanPassword);
            Assert.Equal("192.168.1.100", wlan.NetworkInterfaceConfig.IpAddress.ToString());
        }

        [Fact]
        public void ReaderSettingsAndAutoScanReadAndWriteTheirSettings()
        {
            var reader = new Reader("127.0.0.1");
            var values = new List<decimal>();
            using (new Ui(form =>
            {
                if (!(form is SettingsDialog)) return false;
                // The table is the dialog's only control, so its NumericUpDown children are the
                // fields in key order.
                var fields = form.Controls[0].Controls.OfType<NumericUpDown>().ToList();
                values.AddRange(fields.Select(f => f.Value));
                // Only the first field changes; OK runs Save, which writes every key and then
                // freezes them.
                fields[0].Value = 7;
                form.AcceptButton.PerformClick();
                return true;
            }))
            {
                Assert.Equal(DialogResult.OK, new Sht9000Config(reader).ShowDialog());
                Assert.Equal(DialogResult.OK, new Stk9150Config(reader).ShowDialog());
            }
            // Three values read per dialog: 3, 10 and 30 for keys 0x60 to 0x62, then 1, 500 and
            // 1000 for keys 0x70 to 0x72.
            Assert.Equal(new decimal[] { 3, 10, 30, 1, 500, 1000 }, values);
            reader.Close();
        }

        [Fact]
        public void OptionsOfferOneInitStrategyForSerialOnly()
        {
            var options = new OptionsForm();
            // Checking two items leaves only one checked, so the list keeps a single strategy.
            options.cListBox_InitStrategy.SetItemChecked(0, true);
            options.cListBox_InitStrategy.SetItemChecked(2, true);
            Assert.Equal(new object[] { "Assume Selected" }, options.cListBox_InitStrategy.CheckedItems.Cast<object>());
            // Checking and then unchecking the first interface leaves the strategy group disabled.
            options.InterfacesCheckedListBox.SetItemChecked(0, true);
            options.InterfacesCheckedListBox.SetItemChecked(0, false);
            Assert.False(Ui.Get<GroupBox>(options, "groupBox_InitStrategy").Enabled);
        }

        [Fact]
        public void BluetoothPickerListsAndConnectsADevice()
        {
            // The temporary file holds tab-separated command and reply lines for a Reader built
            // from its path; the BBBB103A reply lists two devices, and only the first one, ending
            // AA, has a connect reply.
            string data = Path.GetTempFileName();
            File.WriteAllLines(data, new[]
            {
                "0000\t0000", "102D\t102D/SBS2000/1.00/T/@Base", "1004\t1004", "102900\t10290006",
                "BBBB103A\t103A0011223344AASTK2720-0001;0011223344BBSTK2720-0002", "BBBB103B0011223344AA\t103B"
            });
            var picker = new BtSelectForm { BaseStation = new Reader(data) };
            using (new Ui(form =>
            {
                // Connect is pressed on the list's default selection once devices are listed.
                if (form != picker || Ui.Get<ListBox>(form, "DeviceList").Items.Count == 0) return false;
                Ui.Get<Button>(form, "ConnectButton").PerformClick();
                return true;
            }))
            {
                Assert.Equal(DialogResult.OK, picker.ShowDialog());
            }
            Assert.Equal("STK2720-0001 (0011223344AA)", picker.Device.ToString());

            // a device out of reach, and a station that cannot search
            picker = new BtSelectForm { BaseStation = new Reader(data) };
            using (new Ui(form =>
            {
                if (Confirm(form)) return true;
                if (form != picker || Ui.Get<ListBox>(form, "DeviceList").Items.Count == 0 || !Ui.Get<TableLayoutPanel>(form, "tableLayoutPanel1").Enabled) return false;
                // The second device has no connect reply line, so Connect brings a message; once
                // that message is recorded, the next call presses Cancel.
                Ui.Get<ListBox>(form, "DeviceList").SelectedIndex = 1;
                Ui.Get<Button>(form, _messages.Count == 0 ? "ConnectButton" : "CancelButton").PerformClick();
                return true;
            }))
            {
                Assert.Equal(DialogResult.Cancel, picker.ShowDialog());
            }
            // Without the search line the station has no reply to its search; the callback cancels
            // once a second message, this picker's, has been recorded.
            File.WriteAllLines(data, File.ReadAllLines(data).Where(l => !l.StartsWith("BBBB103A")));
            picker = new BtSelectForm { BaseStation = new Reader(data) };
            using (new Ui(form =>
            {
                if (Confirm(form)) return true;
                if (form != picker || _messages.Count < 2) return false;
                Ui.Get<Button>(form, "CancelButton").PerformClick();
                return true;
            }))
            {
                Assert.Equal(DialogResult.Cancel, picker.ShowDialog());
            }
            // One message from each of the last two pickers.
            Assert.Equal(2, _messages.Count);
        }

        [Fact]
        public void TagBufferIsDownloadedUploadedClearedAndTagsScanned()
        {
            var reader = new Reader("127.0.0.1");
            var grid = new DataGridView();
            grid.Columns.Add("nr", "Nr");
            grid.Columns.Add("tag", "Tag");
            // Column 1 of the grid receives the tag numbers.
            var util = new DeviceUtil(reader, grid, null, null);
            using (new Ui(Confirm))
            {
                // Download lists the two tags stored in the reader.
                util.DownloadTagList();
                Assert.Equal(new[] { "E2003412B802011630001234", "E2003412B802011630005678" }, grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells[1].Value));
                // Upload and clear each ask before changing the reader; Confirm answers Yes and
                // records both questions.
                util.UploadTagList();
                util.clearTagbuffer();
                grid.Rows.Clear();
                // With the grid emptied, scanning fills it with the two tags asserted below.
                util.ScanforTags();
            }
            Assert.Equal(new[] { "The reader has stored 2 items.\r\nDo you want to override ?\r\nAll exisisting items in the reader will be cleared!", "The reader has stored 2 items.\r\nDo you want to delete them ?\r\nAll exisisting items in the reader will be cleared!" }, _messages);
            Assert.Equal(new[] { "E004010012345678", "E004010087654321" }, grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells[1].Value));
            reader.Close();
        }
    }
}
