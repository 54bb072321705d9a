/*
 * Runs a device picker that keeps rediscovering readers on the selected interfaces and lets the
 * user choose one from a list or type an IP address. A BackgroundWorker runs Search off the UI
 * thread, which replaces _devices through Reader.GetPorts; its completion handler runs UpdateList
 * to reconcile ReaderList with that array, then restarts the worker until the form is closed. When
 * Splash is set, one search runs on the thread handed to a SplashForm before the loop starts. The
 * chosen device is kept in _device, which callers read through Device, while checked lists feed
 * the Discover flags and initstrategy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace Quabera
{
    public partial class DiscoveryForm : Form
    {
        /// <summary>
        /// Set by selecting a list row, by a valid typed IP address, or reset to the list selection
        /// when the typed address turns invalid.
        /// </summary>
        private Device _device;
        /// <summary>
        /// Written by each Search and read by UpdateList; in the worker loop that read happens only
        /// in RunWorkerCompleted, after Search has returned.
        /// </summary>
        private Device[] _devices;

        /// <summary>
        /// Kept in step with the selected row of checkedListBoxInitStrategy.
        /// </summary>
        public InitStrategy initstrategy;

        /// <summary>
        /// Callers may change these public flags before showing the form; Load copies them into the
        /// checkboxes, and Search reads them again on every pass, so changes apply from the next
        /// pass on.
        /// </summary>
        public bool Splash;
        public bool DiscoverSerial;
        public bool DiscoverNetwork;
        public bool DiscoverUsb;
        public bool DiscoverBluetooth;
        public bool DiscoverBluetoothIn;
        /// <summary>
        /// Has no checkbox, so only code can turn it off.
        /// </summary>
        public bool DiscoverBluetoothDefaultIn;

        /// <summary>
        /// Set on FormClosed; a pass already running still finishes, but its completion handler
        /// then starts no new one.
        /// </summary>
        private bool cancelWorker;

        #region Constructor

        public DiscoveryForm()
        {
            InitializeComponent();


            this.Icon = Logo.Icon();

            Splash = false;
            DiscoverUsb = true;
            DiscoverSerial = true;
            DiscoverNetwork = true;
            DiscoverBluetoothDefaultIn = true;
            DiscoverBluetooth = true;
            DiscoverBluetoothIn = true;
            initstrategy = InitStrategy.FindFastest;

            cancelWorker = false;

            // Tab stops for the tab-separated text of the Device rows.
            ReaderList.CustomTabOffsets.AddRange(new int[] { 90, 150 });
            // Selects the first baud rate in the designer list.
            ComboBoxBaudrate.SelectedIndex = 0;


           
            // If the designer's font family is not installed, falls back to Courier New; the match
            // is by family name only.
            System.Drawing.Text.InstalledFontCollection   installedFonts = new System.Drawing.Text.InstalledFontCollection();
            bool fontfound = false;   
            foreach (FontFamily font in installedFonts.Families)
            {
                if (font.Name == this.ReaderList.Font.Name)
                {
                    fontfound = true;
                    break;
            }
            }
            if (!fontfound)
            {
                this.ReaderList.Font = new System.Drawing.Font("Courier New", 9.3f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            }
           
             // The IP row starts hidden with a blank toggle label; its Tag is still null, so the
             // first click on the label shows the row.
             flowLayoutPanelipAdr.Visible = false;
            ShowManualEnterIpAdr.Text = "  ";
        }
        
        #endregion

        #region Properties

        public Device Device
        {
            get { return _device; }
            set { _device = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the interface mask by OR-ing one flag per enabled option onto Unknown; with only
        /// DiscoverSerial and DiscoverUsb true the mask is Unknown | Usb | Serial.
        /// </summary>
        private void Search()
        {
            ConnectionType contype = ConnectionType.Unknown;

            if (DiscoverNetwork)
            {
                contype |= ConnectionType.TcpIp;
            }
            if (DiscoverUsb)
            {
                contype |= ConnectionType.Usb;
            }
            if (DiscoverBluetooth)
            {
                contype |= ConnectionType.Bluetooth;
            }
            if (DiscoverBluetoothIn)
            {
                contype |= ConnectionType.BluetoothIn;
            }
            if (DiscoverBluetoothDefaultIn)
            {
                contype |= ConnectionType.BluetoothDefaultIn;
            }
            if (DiscoverSerial)
            {
                contype |= ConnectionType.Serial;
            }

            _devices = Reader.GetPorts(contype, 1000);
        }

        /// <summary>
        /// Removes vanished rows first and then appends new ones, so rows still present keep their
        /// place and selection.
        /// </summary>
        private void UpdateList()
        {
            List<Device> remove = new List<Device>();

            #region check for vanished devices

            // Matches use Equals; removals are collected first because Items is being enumerated.
            foreach (Device devItem in ReaderList.Items)
            {
                bool found = false;
                foreach (Device dev in _devices)
                {
                    if (dev.Equals(devItem))
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    remove.Add(devItem);
                }
            }

            foreach (Device rem in remove)
            {
                ReaderList.Items.Remove(rem);
            }

            #endregion

            #region add new Devices

            foreach (Device dev in _devices)
            {
                // Contains also compares with Equals, so a device already listed is not added
                // twice.
                if (!ReaderList.Items.Contains(dev))
                {
                    ReaderList.Items.Add(dev);

                    // Only newly added rows can be selected here, for example when a device with
                    // the remembered Target reappears.
                    if (_device != null)
                    {
                        if (dev.Target == _device.Target)
                        {
                            ReaderList.SelectedItem = dev;
                        }
                    }
                }
            }

            #endregion

            // Either a selected row or a typed address tagged valid by
            // ButtonTextBoxIpAdr_TextChanged enables the buttons.
            ButtonTerminal.Enabled = (ReaderList.SelectedItem != null) || (string)ButtonTextBoxIpAdr.Tag == "valid";
            ButtonConnect.Enabled  = (ReaderList.SelectedItem != null) || (string)ButtonTextBoxIpAdr.Tag == "valid";

            statusLabel.Text = ReaderList.Items.Count.ToString() + " devices found:";
        }

        #endregion

        #region Events
    
        /// <summary>
        /// Without Splash, the button panel and control box stay disabled until the first completed
        /// pass re-enables them. With Splash, a modal splash runs one search first, so the list is
        /// filled before the loop starts.
        /// </summary>
        private void DiscoveryForm_Load(object sender, EventArgs e)
        {
            int index;

            if (!this.Splash)
            {
                ControlBox = false;
                flowLayoutPanel1.Enabled = false;
                searchWorker.RunWorkerAsync();
            }
            else
            {
                SplashForm sf = new SplashForm(1000, new Thread(SplashThread));
                sf.ShowDialog();

                UpdateList();

                searchWorker.RunWorkerAsync();
            }

            // Indices follow the designer order: Serial, USB, Network, Bluetooth Out, Bluetooth
            // In.
            checkedListBoxInterfaces.SetItemChecked(0, DiscoverSerial);
            checkedListBoxInterfaces.SetItemChecked(1, DiscoverUsb);
            checkedListBoxInterfaces.SetItemChecked(2, DiscoverNetwork);
            checkedListBoxInterfaces.SetItemChecked(3, DiscoverBluetooth);
            checkedListBoxInterfaces.SetItemChecked(4, DiscoverBluetoothIn);

            index = 0;
            // Rows are found by display text; if a text is missing, IndexOf gives -1 and row 0 is
            // used.
            switch (initstrategy)
            {
                case InitStrategy.DetectCurrent:
                    index = checkedListBoxInitStrategy.Items.IndexOf("Detect Current");
                    break;
                case InitStrategy.AssumeSelected:
                    index = checkedListBoxInitStrategy.Items.IndexOf("Assume Selected");
                    break;
                case InitStrategy.FindFastest:
                default:
                    index = checkedListBoxInitStrategy.Items.IndexOf("Find Fastest");
                    break;
            }
            if (index == -1)
                index = 0;

            checkedListBoxInitStrategy.SelectedIndex = index;
            checkedListBoxInitStrategy.SetItemChecked(index, true);

            // Called directly so initstrategy and the baud group are applied even if setting
            // SelectedIndex raised no change event.
            checkedListBoxInitStrategy_SelectedIndexChanged(checkedListBoxInitStrategy, null);
        }

        /// <summary>
        /// Body of the thread given to SplashForm; fills _devices for the UpdateList call in Load.
        /// </summary>
        private void SplashThread()
        {
            Search();
        }

        /// <summary>
        /// A null selection or a device with null Target leaves _device and the buttons unchanged.
        /// </summary>
        private void ReaderList_SelectedIndexChanged(object sender, EventArgs e)
        {
            Device dev = (Device)ReaderList.SelectedItem;

            if (dev != null)
            {
                if (dev.Target != null)
                {
                    _device = dev;

                    ButtonTerminal.Enabled = true;
                    ButtonConnect.Enabled = true;

                    #region serial specific

                    // The init strategy group shows only for serial devices, and the baud group
                    // only when AssumeSelected is also chosen.
                    if (dev.Type == ConnectionType.Serial)
                    {
                        groupBoxInitStrategy.Visible = true;

                        if (this.initstrategy == InitStrategy.AssumeSelected)
                            groupBoxBaudrate.Visible = true;
                    }
                    else
                    {
                        groupBoxInitStrategy.Visible = false;
                        groupBoxBaudrate.Visible = false;
                    }

                    #endregion
                 
                }
            }
        }

        /// <summary>
        /// Runs off the UI thread, so it must not touch controls.
        /// </summary>
        private void SearchWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Search();

            // Adds a one-second pause before the next pass whenever network discovery is off.
            if (!DiscoverNetwork)
            {
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Runs on the UI thread that started the worker, so it may update controls before starting
        /// the next pass.
        /// </summary>
        private void SearchWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            UpdateList();

            if (!this.flowLayoutPanel1.Enabled)
            {
                this.flowLayoutPanel1.Enabled = true;
                ControlBox = true;
            }

            if (!cancelWorker)
                searchWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Only raises the flag; the loop ends at the next completion.
        /// </summary>
        private void DiscoveryForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.cancelWorker = true;
        }

        /// <summary>
        /// ButtonOptions is hidden in the designer but public, so a caller can show it to toggle
        /// the options panel.
        /// </summary>
        private void ButtonOptions_Click(object sender, EventArgs e)
        {
            this.splitContainer1.Panel1Collapsed = !this.splitContainer1.Panel1Collapsed;
        }

        private void checkedListBoxInterfaces_SelectedIndexChanged(object sender, EventArgs e)
        {
            // DiscoverBluetoothDefaultIn is not read from the list and keeps its value.
            this.DiscoverSerial = this.checkedListBoxInterfaces.GetItemChecked(0);
            this.DiscoverUsb = this.checkedListBoxInterfaces.GetItemChecked(1);
            this.DiscoverNetwork = this.checkedListBoxInterfaces.GetItemChecked(2);
            this.DiscoverBluetooth = this.checkedListBoxInterfaces.GetItemChecked(3);
            this.DiscoverBluetoothIn = this.checkedListBoxInterfaces.GetItemChecked(4);
        }

        private void checkedListBoxInitStrategy_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Keeps a single checked strategy by unchecking the first checked row; the handler is
            // detached meanwhile so that SetItemChecked does not call it again.
            if (e.NewValue == CheckState.Checked &&
                this.checkedListBoxInitStrategy.CheckedItems.Count > 0)
            {
                this.checkedListBoxInitStrategy.ItemCheck -= 
                    new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxInitStrategy_ItemCheck);

                this.checkedListBoxInitStrategy.SetItemChecked(
                    this.checkedListBoxInitStrategy.CheckedIndices[0], false);

                this.checkedListBoxInitStrategy.ItemCheck += 
                    new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxInitStrategy_ItemCheck);
            }
            if (e.NewValue == CheckState.Checked &&
                checkedListBoxInitStrategy.CheckedItems.Count == 0)
            {
                this.checkedListBoxInitStrategy.ItemCheck -=
                    new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxInitStrategy_ItemCheck);

                this.checkedListBoxInitStrategy.SetItemChecked(e.Index, false);

                this.checkedListBoxInitStrategy.ItemCheck += 
                    new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxInitStrategy_ItemCheck);
            }
        }

        /// <summary>
        /// Load calls this with a null EventArgs, so e must stay unused.
        /// </summary>
        private void checkedListBoxInitStrategy_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckedListBox lb = (CheckedListBox)sender;
            String val = lb.SelectedItem.ToString();

            switch (val)
            {
                case "Assume Selected":
                    this.initstrategy = InitStrategy.AssumeSelected;
                    // Assume Selected shows the baud group only while the init strategy group is
                    // visible, that is, while a serial device is selected.
                    groupBoxBaudrate.Visible = groupBoxInitStrategy.Visible;
                    break;

                case "Detect Current":
                    this.initstrategy = InitStrategy.DetectCurrent;
                    groupBoxBaudrate.Visible = false;
                    break;

                case "Find Fastest":
                default:
                    this.initstrategy = InitStrategy.FindFastest;
                    groupBoxBaudrate.Visible = false;
                    break;
            } 
           
        }

        /// <summary>
        /// Colour and tag are set after Clear, so they override whatever TextChanged set if Clear
        /// raised it.
        /// </summary>
        private void ButtonTextBoxIpAdr_Button_Click(object sender, EventArgs e)
        {
            this.ButtonTextBoxIpAdr.Clear();
            this.ButtonTextBoxIpAdr.BackColor = SystemColors.Window;
            this.ButtonTextBoxIpAdr.Tag = "";
        }

        private void ButtonTextBoxIpAdr_TextChanged(object sender, EventArgs e)
        {
            TextBox thisTextbox = sender as TextBox;
            // A valid address immediately replaces _device with a TcpIp device, overriding any
            // list selection; an invalid one clears the tag and gives the list selection back.
            if (InterfaceForm.IsValidIp(thisTextbox.Text))
            {
                thisTextbox.BackColor = Color.LightGreen;
                thisTextbox.Tag = "valid";

                // The new device carries only Address and Type.
                Device dev = new Device();
                dev.Address = IPAddress.Parse(thisTextbox.Text);
                dev.Type = ConnectionType.TcpIp;
                _device = dev;
            }
            else
            {
                thisTextbox.BackColor = Color.LightCoral;
                thisTextbox.Tag = "";
                // May set _device to null when no row is selected.
                _device = (Device)ReaderList.SelectedItem;
            }
        }

        /// <summary>
        /// Revalidating on focus lets a typed address take back _device after a list selection
        /// replaced it.
        /// </summary>
        private void ButtonTextBoxIpAdr_Enter(object sender, EventArgs e)
        {
            ButtonTextBoxIpAdr_TextChanged(sender, e);
        }

        /// <summary>
        /// Toggles by the Tag text "Checked"; hiding the row leaves the typed text and _device as
        /// they are.
        /// </summary>
        private void ShowManualEnterIpAdr_Click(object sender, EventArgs e)
        {
            Label thisLabel=sender as Label;
            if((string)thisLabel.Tag =="Checked")
            {
                thisLabel.Tag="";
                thisLabel.Text="  ";
                this.flowLayoutPanelipAdr.Visible=false;
            }else{
                 thisLabel.Tag="Checked";
                 thisLabel.Text="IP";
                this.flowLayoutPanelipAdr.Visible=true;
            }
        }
        #endregion

    }
}
