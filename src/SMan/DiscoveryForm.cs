/*
 * Lets the user pick a reader device. A BackgroundWorker runs Search over and over: Search turns
 * the Discover flags into a ConnectionType mask and stores the Reader.GetPorts result in _devices.
 * Each time a search completes, UpdateList merges that result into ReaderList on the UI thread,
 * and the worker is restarted until the form closes. Picking a list entry, or typing a valid IP
 * address into the manual field, sets _device, which is exposed through Device. Load copies the
 * public option fields into the check lists, so they must be set before the form is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Net;
using Quabera;

namespace SMan
{ 
    public partial class DiscoveryForm : System.Windows.Forms.Form
    {
        #region Application-specific

        private Device _device;
        /// <summary>
        /// Set when a list entry is selected or a valid manual IP is typed. UpdateList compares new
        /// entries against its Target to reselect it.
        /// </summary>
        public Device Device
        {
            get { return _device; }
            set { _device = value; }
        }

        /// <summary>
        /// Result of the latest Search. Each pass replaces the whole array, and UpdateList treats
        /// it as the full current set of devices.
        /// </summary>
        private Device[] _devices;

        /// <summary>
        /// Kept in step with the selected item of the init strategy list by
        /// checkedListBoxInitStrategy_SelectedIndexChanged.
        /// </summary>
        public InitStrategy initstrategy;

        #region Options

        /// <summary>
        /// Chosen in Load: when true, the first search runs behind a SplashForm dialog before the
        /// list is filled.
        /// </summary>
        public bool Splash = false;
        /// <summary>
        /// Each flag adds one ConnectionType to the mask built in Search. The constructor sets all
        /// of them to true.
        /// </summary>
        public bool DiscoverSerial = false;
        public bool DiscoverNetwork = false;
        public bool DiscoverUsb = false;
        public bool DiscoverBluetooth = false;
        public bool DiscoverBluetoothIn = false;
        /// <summary>
        /// Has no entry in the interfaces check list, so only code can change it.
        /// </summary>
        public bool DiscoverBluetoothDefaultIn = false;

        #endregion

        #region searchWorker

        /// <summary>
        /// Set when the form closes, so the next worker completion does not start another search.
        /// </summary>
        private bool cancelWorker = false;

        private void Search()
        {
            // Starts from Unknown and ORs in one flag for each enabled interface. The same mask is
            // rebuilt on every pass, so flag changes take effect on the next search.
            ConnectionType ct = ConnectionType.Unknown;

            if (DiscoverNetwork)
                ct |= ConnectionType.TcpIp;
            if (DiscoverUsb)
                ct |= ConnectionType.Usb;
            if (DiscoverBluetooth)
                ct |= ConnectionType.Bluetooth;
            if (DiscoverBluetoothIn)
                ct |= ConnectionType.BluetoothIn;
            if (DiscoverBluetoothDefaultIn)
                ct |= ConnectionType.BluetoothDefaultIn;
            if (DiscoverSerial)
                ct |= ConnectionType.Serial;

            _devices = Reader.GetPorts(ct, 1000);
        }

        /// <summary>
        /// Runs on the UI thread, either after the splash dialog or in the worker's completion
        /// handler, so the list is changed only there.
        /// </summary>
        private void UpdateList()
        {
            // remove all items that are not on the list anymore
            System.Collections.Generic.List<Device> del = new System.Collections.Generic.List<Device>();
            // Entries to remove are collected first, because removing items from ReaderList.Items
            // while enumerating it would throw.
            foreach (Device item in ReaderList.Items)
            {
                bool found = false;

                // Matching uses Equals, the same test Contains uses below, so removal and addition
                // agree on what counts as the same device.
                foreach (Device ps in _devices)
                    if (ps.Equals((Device)item))
                        found = true;

                if (!found) del.Add((Device)item);
            }

            foreach (Device item in del)
                ReaderList.Items.Remove(item);

            // add all items that are not in the list already
            foreach (Device ps in _devices)
            {
                if (!ReaderList.Items.Contains(ps))
                {
                    ReaderList.Items.Add(ps);

                    // Only newly added entries are checked, so a device that disappears and comes
                    // back is reselected if its Target matches the last chosen one.
                    if (_device != null)
                        if (ps.Target == _device.Target)
                            ReaderList.SelectedItem = ps;
                }
            }

            // A valid manual IP enables both buttons even when nothing is selected in the list.
            ButtonTerminal.Enabled = ReaderList.SelectedItem != null || ButtonTextBoxIpAdr.Tag.ToString() == "valid";
            ButtonConnect.Enabled = ReaderList.SelectedItem != null || ButtonTextBoxIpAdr.Tag.ToString() == "valid";

            statusLabel.Text = ReaderList.Items.Count.ToString() + " devices found:";
        }
        #endregion

        #endregion

        #region Constructor & Load & Closed
        public DiscoveryForm()
        {
            // Required for Windows Form Designer support
            InitializeComponent();
            
            this.Icon = Logo.Icon();
            Splash = false;

            // All interfaces are searched by default, and Load copies these values into the
            // interfaces check list.
            DiscoverUsb = true;
            DiscoverSerial = true;
            DiscoverNetwork = true;
            DiscoverBluetoothDefaultIn = true;
            DiscoverBluetooth = true;
            DiscoverBluetoothIn = true;

            // Initialize init strategy
            initstrategy = InitStrategy.FindFastest;

            // Initialize Background
            cancelWorker = false;

            // Init Listbox
            ListBox.IntegerCollection ic = ReaderList.CustomTabOffsets;
            // Tab stops 65 and 125 line up the tab-separated columns of the listed devices, since
            // UseCustomTabOffsets is enabled.
            ic.Add(65);
            ic.Add(125);

            // Init baudrate
            ComboBoxBaudrate.SelectedIndex = 0;// default = 9600

            // Init Font
            // Chooses another font if the specified one is not available
            System.Drawing.Text.InstalledFontCollection InstalledFontCollection = new System.Drawing.Text.InstalledFontCollection();
            // Falls back to Courier New when no installed family has the name of the list's
            // current font.
            bool test = false;
            foreach (System.Drawing.FontFamily FontFamily in InstalledFontCollection.Families)
            {
                if (FontFamily.Name == this.ReaderList.Font.Name)
                {
                    test = true;
                    break;
                }
            }
            if (!test)
            {
                this.ReaderList.Font = new System.Drawing.Font("Courier New", 9.3F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            }

            // Init of IP adr
            this.flowLayoutPanelipAdr.Visible = false;

            // Init of ManualButton
            this.ShowManualEnterIpAdr.Text = "  ";
        }


        void DiscoveryForm_Load(object sender, EventArgs e)
        {
            // Without a splash, the control box and button bar stay disabled until
            // SearchWorker_RunWorkerCompleted re-enables them after the first search.
            if (!Splash)
            {
                ControlBox = false;
                flowLayoutPanel1.Enabled = false;
                searchWorker.RunWorkerAsync();
            }
            else
            {
                SplashForm f = new SplashForm(1000, new System.Threading.Thread(new ThreadStart(SplashThread)));
                f.ShowDialog();
                // The splash thread has already filled _devices, so the list is shown at once, and
                // the worker then keeps it up to date.
                UpdateList();
                searchWorker.RunWorkerAsync();
            }

            // Indexes 0 to 4 follow the order of the designer items: Serial, USB, Network,
            // Bluetooth Out, Bluetooth In.
            checkedListBoxInterfaces.SetItemChecked(0, DiscoverSerial);
            checkedListBoxInterfaces.SetItemChecked(1, DiscoverUsb);
            checkedListBoxInterfaces.SetItemChecked(2, DiscoverNetwork);
            checkedListBoxInterfaces.SetItemChecked(3, DiscoverBluetooth);
            checkedListBoxInterfaces.SetItemChecked(4, DiscoverBluetoothIn);
            //Setting of the current SelectedInitStrategy
            int CurrInitStrategy = 0;
            // Maps the enum to the list item with the same text. An unmatched text gives -1, which
            // is turned into index 0 below.
            switch (initstrategy)
            {
                case InitStrategy.DetectCurrent:
                    CurrInitStrategy = checkedListBoxInitStrategy.Items.IndexOf("Detect Current");
                    break;
                case InitStrategy.AssumeSelected:
                    CurrInitStrategy = checkedListBoxInitStrategy.Items.IndexOf("Assume Selected");
                    break;
                case InitStrategy.FindFastest:
                default:
                    CurrInitStrategy = checkedListBoxInitStrategy.Items.IndexOf("Find Fastest");
                    break;
            }
            //Set for default init strategy "find fastest" in case of an unknown expression
            if (CurrInitStrategy == -1) CurrInitStrategy = 0;
            //Mark current checkbox
            checkedListBoxInitStrategy.SelectedIndex = CurrInitStrategy;
            // This goes through checkedListBoxInitStrategy_ItemCheck, which unchecks any other
            // item first.
            checkedListBoxInitStrategy.SetItemChecked(CurrInitStrategy, true);
            // Called directly so that initstrategy and the baud rate box are set from the list
            // even before the user touches it.
            this.checkedListBoxInitStrategy_SelectedIndexChanged(checkedListBoxInitStrategy, null);//Set the initStrategy variable for this form equal with the checkbox
        }

        private void SplashThread()
        {
            Search();
        }
        #endregion

        #region Button Handlers

        private void ReaderList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Device ps = (Device)ReaderList.SelectedItem;

            if (ps != null)
                if (ps.Target != null)
                {
                    _device = ps;

                    // control accessible controls
                    ButtonTerminal.Enabled = true;
                    ButtonConnect.Enabled = true;

                    // The init strategy options apply only to serial devices. The baud rate box is
                    // shown only when the strategy is AssumeSelected.
                    if (ps.Type == ConnectionType.Serial)
                    {
                        groupBoxInitStrategy.Visible = true;
                        if (initstrategy == InitStrategy.AssumeSelected)
                            groupBoxBaudrate.Visible = true;
                    }
                    else
                    {
                        groupBoxInitStrategy.Visible = false;
                        groupBoxBaudrate.Visible = false;
                    }
                }
        }


        /// <summary>
        /// Runs on the worker thread and reads the Discover flags that the UI thread writes.
        /// </summary>
        private void SearchWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Search();

            // When network search is off, a one-second pause keeps the restart loop from polling
            // without a break.
            if (!DiscoverNetwork)
                Thread.Sleep(1000);
        }

        private void SearchWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            UpdateList();

            if (!flowLayoutPanel1.Enabled)
            {
                flowLayoutPanel1.Enabled = true;
                ControlBox = true;
            }

            // Restarting here makes the search continuous: each completion queues the next pass
            // until FormClosed sets cancelWorker.
            if (!cancelWorker)
                searchWorker.RunWorkerAsync();
        }

        private void DiscoveryForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            cancelWorker = true;
        }

        private void ButtonOptions_Click(object sender, EventArgs e)
        {
            splitContainer1.Panel1Collapsed = !splitContainer1.Panel1Collapsed;
        }

        #endregion

        private void checkedListBoxInterfaces_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The indexes must match the order of the designer items. Search picks up the new
            // flags on its next pass.
            DiscoverSerial = checkedListBoxInterfaces.GetItemChecked(0);
            DiscoverUsb = checkedListBoxInterfaces.GetItemChecked(1);
            DiscoverNetwork = checkedListBoxInterfaces.GetItemChecked(2);
            DiscoverBluetooth = checkedListBoxInterfaces.GetItemChecked(3);
            DiscoverBluetoothIn = checkedListBoxInterfaces.GetItemChecked(4);
        }

        private void checkedListBoxInitStrategy_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // During ItemCheck, CheckedItems still shows the state before this change. The
            // previously checked item is unchecked so that at most one stays checked.
            if (e.NewValue == CheckState.Checked && checkedListBoxInitStrategy.CheckedItems.Count > 0)
            {
                // The handler is detached while SetItemChecked runs, so the nested call does not
                // re-enter this method.
                checkedListBoxInitStrategy.ItemCheck -= new ItemCheckEventHandler(checkedListBoxInitStrategy_ItemCheck);
                checkedListBoxInitStrategy.SetItemChecked(checkedListBoxInitStrategy.CheckedIndices[0], false);
                checkedListBoxInitStrategy.ItemCheck += new ItemCheckEventHandler(checkedListBoxInitStrategy_ItemCheck);
            }
            // Also true after the first block has cleared the earlier check, because CheckedItems
            // then counts zero.
            if (e.NewValue == CheckState.Checked && checkedListBoxInitStrategy.CheckedItems.Count == 0)
            {
                checkedListBoxInitStrategy.ItemCheck -= new ItemCheckEventHandler(checkedListBoxInitStrategy_ItemCheck);
                checkedListBoxInitStrategy.SetItemChecked(e.Index, false);
                checkedListBoxInitStrategy.ItemCheck += new ItemCheckEventHandler(checkedListBoxInitStrategy_ItemCheck);
            }
        }

        private void checkedListBoxInitStrategy_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The case labels must match the designer item texts exactly. Any other text falls
            // through to FindFastest.
            string currsel = ((CheckedListBox)sender).SelectedItem.ToString();
            switch (currsel)
            {
                case "Assume Selected":
                    initstrategy = InitStrategy.AssumeSelected;
                    // Shows the baud rate box only while the init strategy group is visible, that
                    // is, while a serial device is selected.
                    groupBoxBaudrate.Visible = groupBoxInitStrategy.Visible;
                    break;
                case "Detect Current":
                    initstrategy = InitStrategy.DetectCurrent;
                    groupBoxBaudrate.Visible = false;
                    break;
                case "Find Fastest":
                default:
                    initstrategy = InitStrategy.FindFastest;
                    groupBoxBaudrate.Visible = false;
                    break;
            }
        }

      
        private void ButtonTextBoxIpAdr_Button_Click(object sender, EventArgs e)
        {
            //Clear Button - manual IPEntry
            ButtonTextBoxIpAdr.Clear();
            // Color and Tag are reset after Clear. An empty Tag makes UpdateList stop treating the
            // manual address as valid.
            ButtonTextBoxIpAdr.BackColor = System.Drawing.SystemColors.Window;
            ButtonTextBoxIpAdr.Tag = "";
        }

        private void ButtonTextBoxIpAdr_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Tag "valid" is what UpdateList checks to enable Connect and Terminal. The buttons
            // are updated only on the next UpdateList call.
            if (InterfaceForm.IsValidIp(tb.Text))
            {
                tb.BackColor = System.Drawing.Color.LightGreen;
                tb.Tag = "valid";
                
                Device _d = new Device() { Address = IPAddress.Parse(tb.Text), Type = ConnectionType.TcpIp };
                _device = _d;
            }
            else
            {
                tb.BackColor = System.Drawing.Color.LightCoral;
                tb.Tag = "";
                // With no valid address, _device falls back to the list selection, which may be
                // null.
                _device = (Device)ReaderList.SelectedItem;
            } 
        }

        private void ButtonTextBoxIpAdr_Enter(object sender, EventArgs e)
        {
            // Validates again on focus, so the color and _device match the text already in the
            // box.
            ButtonTextBoxIpAdr_TextChanged(sender, e);
        }

        private void ShowManualEnterIpAdr_Click(object sender, EventArgs e)
        {
            //Entering of manual IP address
            Label b = sender as Label;
            // Convert.ToString turns a null Tag into an empty string, so the first click takes the
            // else branch and shows the IP panel.
            if (Convert.ToString(b.Tag) == "Checked")
            {
                b.Tag = "";
                b.Text = "  ";
                flowLayoutPanelipAdr.Visible = false;
            }
            else
            {
                b.Tag = "Checked";
                b.Text = "IP";
                flowLayoutPanelipAdr.Visible = true;
            }
        }
    }
}
