/*
 * Lets a Windows Forms tool pick and open a reader, gather its device information, copy its tag
 * buffer to and from a grid, scan for tags, and read or write SmartRead configurations. The static
 * DisplayConnector loops over a discovery dialog until the user cancels or a reader opens that
 * supports a required function. The instance methods share the reader, grid, status label and
 * progress bar given to the constructor. Most of them first call DeviceConnect, which opens the
 * reader when it is not connected, so callers need no separate open step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Quabera;
using System.Drawing;

namespace FenveLix
{
    public class DeviceUtil
    {
        /// <summary>
        /// Function number passed to IsSupportedFunction in DisplayConnector; a reader without it
        /// is closed and rejected.
        /// </summary>
        private const int FUNCTION_SET_TAGTYPES = 4097;

        private Reader _reader;
        private System.Windows.Forms.DataGridView _dataGridView1;
        private ToolStripLabel _StatusLabelAktion;
        private ToolStripProgressBar _ProgressBar1;

        /// <summary>
        /// A null status label or progress bar is replaced by a new control that is never shown, so
        /// the instance methods can set them without null checks; a null grid is stored as is, and
        /// a null reader leaves _reader unset.
        /// </summary>
        public DeviceUtil(Reader reader, System.Windows.Forms.DataGridView dataGridView1, ToolStripLabel StatusLabelAktion, ToolStripProgressBar ProgressBar1)
        {
            if (reader != null) _reader = reader;
            if (StatusLabelAktion == null) StatusLabelAktion = new ToolStripStatusLabel();
            if (ProgressBar1 == null) ProgressBar1 = new ToolStripProgressBar();

            _dataGridView1 = dataGridView1;
            _ProgressBar1 = ProgressBar1;
            _StatusLabelAktion = StatusLabelAktion;
        }

        /// <summary>
        /// Returns an opened reader and writes the chosen discovery flags and connection type back
        /// through the ref arguments. Returns null when the user cancels the dialog, cancels after
        /// an unsupported reader, or opening throws.
        /// </summary>
        public static Reader DisplayConnector(ref Discover discover, ref ConnectionType connectiontype)
        {
            DiscoveryForm discoveryform;
            DialogResult retResult;
            Reader retReader;

            bool showSplash = true;

            // Each pass builds a new dialog from the current discover flags, which change only on
            // success. The loop ends by break on success or error, or by return when the dialog
            // result is Cancel.
            while (true)
            {
                discoveryform = new DiscoveryForm();
                if (showSplash)
                {
                    discoveryform.Splash = true;
                }

                discoveryform.DiscoverSerial = discover.Serial;
                discoveryform.DiscoverUsb = discover.Usb;
                discoveryform.DiscoverBluetooth = discover.BluetoothOut;
                // Incoming Bluetooth search is turned off in the dialog regardless of the Discover
                // flags.
                discoveryform.DiscoverBluetoothIn = false;
                discoveryform.DiscoverBluetoothDefaultIn = false;
                discoveryform.DiscoverNetwork = discover.Network;

                discoveryform.ButtonOptions.Visible = true;
                discoveryform.initstrategy = InitStrategy.DetectCurrent;
                retResult = discoveryform.ShowDialog();
                if (retResult == DialogResult.OK)
                {
                    retReader = null;
                    // A separate thread shows a please-wait box with a moving progress bar while
                    // the blocking Reader constructor runs. It is aborted once the reader exists,
                    // and again in finally so it also ends when opening throws.
                    ThreadStart threadStart = new ThreadStart(MessageBoxAsync.Show);
                    Thread threadOut = new Thread(threadStart);
                    try
                    {
                        threadOut.Start();
                        // Lets pending UI messages run before the constructor blocks the calling
                        // thread.
                        Application.DoEvents();

                        retReader = new Reader(discoveryform.Device, discoveryform.initstrategy, true, 9600);

                        threadOut.Abort();

                        // Read and write timeouts are set to 10000 right after opening, before the
                        // function check sends its request.
                        retReader.ReadTimeout = 10000;
                        retReader.WriteTimeout = 10000;

                        // As in DeviceConnect(Reader), SmartRead is suspended right after the
                        // connection opens.
                        retReader.SmartRead.Suspend();
                     
                        // On an unsupported reader the connection is closed and connectiontype is
                        // set to Unknown. Cancel ends with null. Retry leaves retResult at OK, so
                        // the loop shows the dialog again without the splash.
                        if (retReader.SystemControl.IsSupportedFunction(FUNCTION_SET_TAGTYPES) == false) {
                            retReader.Close();
                            retReader = null;
                            showSplash = false;
                            connectiontype = ConnectionType.Unknown;
                            DialogResult res1 = MessageBox.Show("Unsupported Reader", "Error!", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                            if (res1 == DialogResult.Cancel)
                            {
                                retResult = DialogResult.Cancel;
                                break;
                            }
                        } else {
                            // The dialog's flags are copied back so the next call starts from
                            // these choices. BluetoothIn and BluetoothDefaultIn come back from the
                            // dialog even though they were sent in as false.
                            discover.Serial = discoveryform.DiscoverSerial;
                            discover.Usb = discoveryform.DiscoverUsb;
                            discover.BluetoothOut = discoveryform.DiscoverBluetooth;
                            discover.BluetoothIn = discoveryform.DiscoverBluetoothIn;
                            discover.BluetoothDefaultIn = discoveryform.DiscoverBluetoothDefaultIn;
                            discover.Network = discoveryform.DiscoverNetwork;
                            connectiontype = discoveryform.Device.Type;
                            break;
                        }
                    }
                    catch (IOException e)
                    {
                        // IOException and any other exception get different messages. Both set
                        // Cancel and break, so the wait thread is aborted in finally and the
                        // method returns null below.
                        DialogResult res = STTMessageBox.Show("Error opening connection", "Details:\r\n" + e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        retResult = DialogResult.Cancel;
                        break;
                    }
                    catch (Exception ei)
                    {
                        DialogResult res = STTMessageBox.Show("Error connecting device", "Details:\r\n" + ei.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        retResult = DialogResult.Cancel;
                        break;
                    }
                    finally
                    {
                        threadOut.Abort();
                    }
                }
                // A dialog closed with Cancel ends the method here; any other result that is not
                // OK simply shows the dialog again.
                if (retResult == DialogResult.Cancel)
                {
                    return null;
                }
            }
            // Reached only after a break from a catch block: a reader created before the exception
            // is closed before null is returned.
            if (retResult == DialogResult.Cancel)
            {
                retReader?.Close();
                return null;
            }
            return retReader; 
        }

        /// <summary>
        /// Builds name/value string pairs for display, starting with the reader's own info strings.
        /// The clock, temperatures and firmware are each read in their own try block with an empty
        /// catch, so a failing query only leaves its rows out. GetReaderInfo is not guarded, so its
        /// exceptions reach the caller.
        /// </summary>
        public static List<string[]> CollectDeviceInfo(Reader reader)
        {
            List<string[]> result = new List<string[]>();
            int tempValue;

            ReaderInfo info = reader.GetReaderInfo();
            result.AddRange(info.InfoAsNameValueStrings);

            if (reader.Supports.RealTimeClock)
            {
                try
                {
                    DateTime dateTime = reader.PeripheryControl.ReadClock();
                    // The day of the week is put in front of the date and time, separated by two
                    // spaces.
                    result.Add(new[] { "Device Date/Time:", dateTime.DayOfWeek.ToString() + "  " + dateTime.ToString() });
                }
                catch
                {
                }
            }

            try
            {
                // A temperature row is added only when the read returns true; tempValue is reused
                // by both reads.
                if (reader.PeripheryControl.ReadSystemTemperature(out tempValue))
                {
                    result.Add(new[] { "System Temperature", String.Format("{0} °C", tempValue) });
                }
            }
            catch
            {
            }
            try
            {
                if (reader.PeripheryControl.ReadSupplementalTemperature(out tempValue))
                {
                    result.Add(new[] { "Supplemental Temperature", String.Format("{0} °C", tempValue) });
                }
            }
            catch
            { }

            try
            {
                // Versions are written as version, dot, build number. Both firmware rows share one
                // try block, so an exception in the interface row also drops the main firmware
                // row.
                if (reader.Firmware.HasRunningInterfaceFW)
                {
                    result.Add(new[] { "Interface Firmware Version", reader.Firmware.RunningInterfaceVersion + "." + reader.Firmware.RunningInterfaceBuildNo });
                }
                result.Add(new[] { "Main Firmware Version", reader.Firmware.RunningMainVersion + "." + reader.Firmware.RunningMainBuildNo });
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Returns the device name from ReadDeviceInfo, or an empty string when the reader cannot
        /// be connected.
        /// </summary>
        public string Name()
        { 
            string name = "";
            if (DeviceConnect())
            {
                DeviceInfo deviceinfo = _reader.SystemControl.ReadDeviceInfo(false);
                name = deviceinfo.Name;
            }
            return name;
        }

        /// <summary>
        /// Same as Name() but for a reader passed in; the connect step is left to the reader's own
        /// DeviceConnect.
        /// </summary>
        public static string Name(Reader __reader)
        {
            string name = "";
            if (__reader.DeviceConnect())
            {
                DeviceInfo deviceinfo = __reader.SystemControl.ReadDeviceInfo(false);
                name = deviceinfo.Name;
            }
            return name;
        }

        /// <summary>
        /// Returns the Version field of ReadDeviceInfo, or an empty string when the reader cannot
        /// be connected.
        /// </summary>
        public static string Version(Reader __reader)
        {
            string name = "";
            if (__reader.DeviceConnect())
            {
                DeviceInfo deviceinfo = __reader.SystemControl.ReadDeviceInfo(false);
                name = deviceinfo.Version;
            }
            return name;
        }
        /// <summary>
        /// Delegates to the static overload with the stored reader.
        /// </summary>
        public string Version()
        {
            return Version(_reader);
        }

        /// <summary>
        /// Replaces the grid rows with the reader's tag buffer, numbering the rows from 1. The
        /// progress bar advances once per item and is reset to the range 0..100 afterwards.
        /// </summary>
        public void DownloadTagList()
        {
            if (DeviceConnect())
            {
                _ProgressBar1.Value = 0;
                _dataGridView1.Rows.Clear();

                _StatusLabelAktion.Text = "loading ...";
                Application.DoEvents();

                if (_reader.IsConnected)
                {
                    ushort itemcount = _reader.Tagbuffer.GetItemCount();
                    _ProgressBar1.Maximum = itemcount;

                    // Layout is suspended for the whole loop and resumed once at the end.
                    _dataGridView1.SuspendLayout();
                    for (ushort i = 0; i < itemcount; i++)
                    {
                        // The first two characters of each buffer item are dropped and the rest
                        // goes into column 1; for example, an item "XXABCD" shows as "ABCD". Items
                        // must be at least two characters long, or Substring throws.
                        _dataGridView1.Rows.Add(new object[] { i + 1, _reader.Tagbuffer.ReadItem(i).Substring(2) });

                        _ProgressBar1.Increment(1);
                        // DoEvents after each row keeps the window repainting during a long read,
                        // but it also lets other UI events run mid-loop.
                        Application.DoEvents();
                    }
                    _dataGridView1.ResumeLayout();

                    _ProgressBar1.Value = 0;
                    _ProgressBar1.Maximum = 100;

                    _StatusLabelAktion.Text = " ";
                }
            }
        }

        /// <summary>
        /// After the user confirms, overwrites the reader's tag buffer with the column 1 values of
        /// the grid. The buffer is cleared, each non-empty row is added with one shared tag type
        /// code, and Freeze is called at the end.
        /// </summary>
        public void UploadTagList()
        {
            if (DeviceConnect())
            {

                _ProgressBar1.Value = 0;
                // Tag type code for every uploaded item: 240 by default, 160 if Gen2 is supported,
                // 67 if Iso15693 is supported. The Iso15693 check comes last, so it wins when both
                // are supported.
                byte tagType = 240;
                _StatusLabelAktion.Text = "loading ...";
                Application.DoEvents();

                if (_reader.IsConnected)
                {
                    TagType supportedTagTypes = _reader.SystemControl.GetSupportedTagTypes();
                    if (supportedTagTypes.HasFlag(TagType.Gen2))
                    {
                        tagType = 160;
                    }
                    if (supportedTagTypes.HasFlag(TagType.Iso15693))
                    {
                        tagType = 67;
                    }

                    ushort itemcount = _reader.Tagbuffer.GetItemCount();
                    _ProgressBar1.Maximum = itemcount;
                    DialogResult res = DialogResult.Yes;
                    // Only a non-empty buffer triggers the prompt. An empty buffer leaves res at
                    // Yes, so the upload goes ahead; answering No leaves the buffer untouched.
                    if (itemcount > 0) res = MessageBox.Show("The reader has stored " + itemcount.ToString() + " items.\r\nDo you want to override ?\r\nAll exisisting items in the reader will be cleared!", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (res == DialogResult.Yes)
                    {
                        _reader.Tagbuffer.Clear();
                        foreach (DataGridViewRow row in _dataGridView1.Rows)
                        {
                            if (row.Cells[1].Value != null)
                            {
                                string item= row.Cells[1].Value.ToString();
                                // An odd-length value gets one leading zero so its length is even;
                                // for example, "ABC" becomes "0ABC".
                                if (item.Length%2 == 1) { item="0" + item; }
                                _reader.Tagbuffer.AddItem(tagType, item);
                            }
                            _ProgressBar1.Increment(1);
                            Application.DoEvents();
                        }
                        // Freeze runs only once, after every row has been added.
                        _reader.Tagbuffer.Freeze();
                    }
                }
                // Status text and progress bar are reset whether or not the upload took place.
                _StatusLabelAktion.Text = " ";
                _ProgressBar1.Value = 0;
                _ProgressBar1.Maximum = 100;
            }
        }

        /// <summary>
        /// Passes buf to SmartRead.SetConfiguration and returns its result, or false when the
        /// reader cannot be connected. The connection is checked again after DoEvents has let the
        /// status text repaint.
        /// </summary>
        public bool setSmartReadConfig(string buf)
        {
            bool result = false;
            if (DeviceConnect())
            {
                _ProgressBar1.Value = 0;
                _StatusLabelAktion.Text = "loading ...";
                Application.DoEvents();

                if (DeviceConnect())
                {
                    result = _reader.SmartRead.SetConfiguration(buf);
                }
                _StatusLabelAktion.Text = " ";
            }
            return result;
        }

        /// <summary>
        /// Same as the string overload, but passes a list to SetConfiguration.
        /// </summary>
        public bool setSmartReadConfig(List<string> buf)
        {
            bool result = false;
            if (DeviceConnect())
            {
                _ProgressBar1.Value = 0;
                _StatusLabelAktion.Text = "loading ...";
                Application.DoEvents();

                if (DeviceConnect())
                {
                    result = _reader.SmartRead.SetConfiguration(buf);
                }
                _StatusLabelAktion.Text = " ";
            }
            return result;
        }

        /// <summary>
        /// Returns the configuration text for cfgname, or an empty string when the reader cannot be
        /// connected; the default empty name is passed to the reader unchanged.
        /// </summary>
        public string getSmartReadConfig(string cfgname = "")
        {
            string str = "";
            if (DeviceConnect())
            {
                _ProgressBar1.Value = 0;
                _StatusLabelAktion.Text = "loading ...";
                Application.DoEvents();

                if (DeviceConnect())
                {
                    str = _reader.SmartRead.GetConfiguration(cfgname);
                }
                _StatusLabelAktion.Text = " ";
            }
            return str;
        }

        /// <summary>
        /// Returns null, not an empty array, when the reader cannot be connected;
        /// MessageBoxSelectSmartReadConig turns that null into an empty list.
        /// </summary>
        public string[] GetConfigurations()
        {
            if (DeviceConnect())
            {
                return _reader.SmartRead.GetConfigurations();
            }
            return null;
        }


        /// <summary>
        /// Runs an inventory for each supported tag family and adds each found string not already
        /// in column 1 as a row labelled "new".
        /// </summary>
        public void ScanforTags()
        {
            if (DeviceConnect())
            {
                _ProgressBar1.Value = 0;
                // Starts empty, so a reader with none of the three families adds no rows.
                string[] teststr = new string[0];
                _StatusLabelAktion.Text = "scanning ...";
                Application.DoEvents();

                if (_reader.IsConnected)
                {
                    // Each supported family replaces teststr, so only the last one in the order
                    // Gen2, Iso15693, Unique supplies the strings that are added.
                    TagType supportedTagTypes = _reader.SystemControl.GetSupportedTagTypes();
                    if (supportedTagTypes.HasFlag(TagType.Gen2))
                    {
                        teststr = _reader.Gen2.CreateAndGetInventory(false, true).ToStringArray();
                    }
                    if (supportedTagTypes.HasFlag(TagType.Iso15693))
                    {
                        Inventory inventory = _reader.Iso15693.CreateAndGetInventory(false, true, InventoryGetMode.Uid);
                        List<string> tmpstr = new List<string>();
                        foreach (Tag tag in inventory)
                        {
                            tmpstr.Add(tag.ToString());
                        }
                        teststr = tmpstr.ToArray();
                    }
                    if (supportedTagTypes.HasFlag(TagType.Unique))
                    {
                        teststr = new string[1];
                        teststr[0] = _reader.Unique.GetUid();
                    }

                    // A string counts as present when a column 1 cell equals it, so each result is
                    // checked against every row before it may be added.
                    foreach (string str in teststr) 
                    {
                        bool found = false;
                        foreach (DataGridViewRow row in _dataGridView1.Rows)
                            if (row.Cells[1].Value != null)
                                if (row.Cells[1].Value.Equals(str)) found = true;
                        if (found == false) 
                            _dataGridView1.Rows.Add(new object[] { "new", str });
                    }

                    _StatusLabelAktion.Text = " ";
                }
            }
        }

        /// <summary>
        /// Forwards to the reader's own DeviceConnect and returns its result.
        /// </summary>
        public bool DeviceConnect()
        {
            return _reader.DeviceConnect();
        }

        /// <summary>
        /// Opens the reader with the default init strategy and 9600 only when it is not connected,
        /// suspends SmartRead after opening, and returns the state after the attempt. An already
        /// open reader is left as it is, SmartRead included.
        /// </summary>
        public static bool DeviceConnect(Reader __reader)
        {
            if (!__reader.IsConnected)
            {
                __reader.Open(InitStrategy.Default, 9600);
                __reader.SmartRead.Suspend();
            }
            return __reader.IsConnected;
        }


        /// <summary>
        /// Clears the reader's tag buffer after confirmation; an empty buffer is cleared without a
        /// prompt.
        /// </summary>
        public void clearTagbuffer()
        {
            if (DeviceConnect())
            {
                ushort itemcount = _reader.Tagbuffer.GetItemCount();
                DialogResult res = DialogResult.Yes;
                if (itemcount > 0) res = MessageBox.Show("The reader has stored " + itemcount.ToString() + " items.\r\nDo you want to delete them ?\r\nAll exisisting items in the reader will be cleared!", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (res == DialogResult.Yes)
                {
                    _reader.Tagbuffer.Clear();
                }
            }
        }

        /// <summary>
        /// Returns the interface layout revision and the device name read from fixed positions in a
        /// configuration response, or two empty strings when not connected. The second request is
        /// sent only when the first fails with FunctionNotSupported; any other StxEtx error is
        /// rethrown to the caller.
        /// </summary>
        public string[] getPageHeader()
        {
            string[] returnstring = { "", "" };
            string response = "";
            if (DeviceConnect())
            {
                //read Configuration data
                try
                {
                    response = _reader.StxEtxRequest("E028c");
                }
                catch (StxEtxException ex)
                {
                    if (ex.Code == StxEtxError.FunctionNotSupported)
                    {
                        response = _reader.StxEtxRequest("E018c");
                    }
                    else
                    {
                        throw;
                    }
                }

                // The response must be at least 72 characters long for both substrings: four
                // characters from offset 46, and twelve from offset 60.
                returnstring[0] = response.Substring(46, 4); // Interface layout revision
                // The twelve characters from offset 60 are converted from hex to bytes and then
                // read as ASCII text.
                byte[] readData = ImExport.HexToBytes(response.Substring(60, 12)); // Device Name
                returnstring[1] = System.Text.ASCIIEncoding.ASCII.GetString(readData);
            }
            return returnstring;
        }

        /// <summary>
        /// Forwards to Supports.Function without connecting first, unlike most other methods here.
        /// </summary>
        public bool SupportsFunction(ushort funktionnr)
        {
            return _reader.Supports.Function(funktionnr);
        }

        /// <summary>Displays a dropdown list with all configuration in the reader</summary>
        /// <returns>String - selected configuration name</returns>
        public string MessageBoxSelectSmartReadConig()
        {
            // Builds a modal selection dialog in code: a top label, a list that fills the middle,
            // and a bottom panel with Cancel and OK buttons.
            Form msgbox = new Form();
            msgbox.StartPosition = FormStartPosition.CenterParent;
            msgbox.MinimizeBox = msgbox.MaximizeBox = false;
            msgbox.FormBorderStyle = FormBorderStyle.FixedDialog;
            msgbox.Text = "Export Configuration";
            Panel buttonpanel = new Panel();
            buttonpanel.Dock = DockStyle.Bottom;
            Label label1 = new Label();
            label1.Text = "Please select one configuration: ";
            label1.Dock = DockStyle.Top;
            label1.BackColor = SystemColors.ActiveBorder;
            label1.TextAlign = ContentAlignment.MiddleLeft;
            Button buttoncancel = new Button();
            buttoncancel.Text = "Cancel";
            buttoncancel.Dock = DockStyle.Right;
            buttoncancel.DialogResult = DialogResult.Cancel;
            buttonpanel.Controls.Add(buttoncancel);
            Button buttonok = new Button();
            buttonok.Text = "OK";
            buttonok.Dock = DockStyle.Right;
            buttonok.DialogResult = DialogResult.OK;
            // The panel is two pixels taller than the OK button.
            buttonpanel.Height = buttonok.Height + 2;
            buttonpanel.Controls.Add(buttonok);
            // A null result, for example when not connected, becomes an empty array so the loop
            // below always has something to iterate.
            string[] configarray = GetConfigurations() ?? new string[0];
            ListBox configlist = new ListBox();
            foreach (string s in configarray)
                configlist.Items.Add(s);
            configlist.AutoSize = true;
            configlist.Dock = DockStyle.Fill;
            // The width is the label's preferred width plus twice its left margin plus 20. The
            // height adds the preferred heights of the label, list and OK button plus 60.
            msgbox.Width = label1.PreferredWidth + label1.Margin.Left + label1.Margin.Left + 20;
            msgbox.Height = label1.PreferredHeight + configlist.PreferredHeight + buttonok.PreferredSize.Height + 60;
            msgbox.Controls.Add(buttonpanel);
            msgbox.Controls.Add(configlist);
            msgbox.Controls.Add(label1);
            // Each button gets half the panel width as it is when this line runs.
            buttoncancel.Width = buttonok.Width = buttonpanel.Width / 2;
            // With no configurations (or no connection) the list stays empty and OK selects nothing.
            if (configlist.Items.Count > 0) configlist.SelectedIndex = 0;
            // Returns the selected name only when OK is pressed with an item selected; otherwise
            // returns an empty string.
            DialogResult retResult = msgbox.ShowDialog();
            if (retResult == DialogResult.OK && configlist.SelectedItem != null)
                return configlist.SelectedItem.ToString();
            else
                return "";
        }

        /// <summary>
        /// Show runs on the thread that DisplayConnector starts. It loops with no exit, stepping
        /// the progress bar every 200 ms and wrapping it to 0 at 100, so it ends only through the
        /// Abort calls there.
        /// </summary>
        private class MessageBoxAsync
        {
            public static void Show()
            {
                STTMessageBox msg = STTMessageBox.ShowInfo("Connecting reader\r\nPlease wait...", "", Application.ProductName, MessageBoxIcon.Information, FormStartPosition.CenterScreen, true, null);
                Application.DoEvents();

                while (true)
                {
                    msg.progressBar1.PerformStep();
                    if (msg.progressBar1.Value >= 100) msg.progressBar1.Value = 0;
                    Thread.Sleep(200);
                }
            }
        }

    }
}
