/*
 * Lets the user pick a Bluetooth device found through the base station reader and connect to it.
 * The search starts when the form is first shown and runs again on Refresh. Both the search and
 * the connect run on a BackgroundWorker. SetBusy shows a centred busy picture and disables the
 * controls until the worker's completion handler runs. BaseStation must be set before the form is
 * shown, because the search worker uses it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LibBtBase
{
    public class BtSelectForm : Form
    {
        private Quabera.BtDevice _btdevice;
        private Quabera.Reader _reader;
        private BackgroundWorker _worker;
        private List<Quabera.BtDevice> _btdevices;

        public BtSelectForm()
        {
            InitializeComponent();

            // Centres the busy picture in the client area; the Resize handler repeats this on
            // every resize.
            pictureBox.Left = (ClientRectangle.Width - pictureBox.Width) / 2;
            pictureBox.Top = (ClientRectangle.Height - pictureBox.Height) / 2;
        }

        public Quabera.Reader BaseStation
        {
            set { _reader = value; }
            get { return _reader; }
        }
        public Quabera.BtDevice Device
        {
            get { return _btdevice; }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// With a device selected, connecting runs in the background and the dialog stays open
        /// until ConnectFinshed. With none selected, the dialog closes at once with OK and nothing
        /// is connected.
        /// </summary>
        private void ConnectButton_Click(object sender, EventArgs e)
        {
            if (_btdevice != null)
            {
                SetBusy( true );
                _worker = new BackgroundWorker();
                _worker.DoWork += new DoWorkEventHandler(WorkerConnect);
                _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ConnectFinshed);
                _worker.RunWorkerAsync();
            }
            else
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Runs on a worker thread: connects the device, then suspends the reader's SmartRead. An
        /// exception from either call reaches ConnectFinshed as e.Error.
        /// </summary>
        private void WorkerConnect(object sender, DoWorkEventArgs e)
        {
            _btdevice.Connect();
            _reader.SmartRead.Suspend();
        }

        private void ConnectFinshed(object sender, RunWorkerCompletedEventArgs e)
        {
            SetBusy(false);
            // On failure the dialog stays open, so the user can retry or pick another device.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Connecting failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void DeviceList_SelectedIndexChanged(object sender, EventArgs e)
        {
            _btdevice = DeviceList.SelectedItem as Quabera.BtDevice;
        }

        private void SearchDevices()
        {
            SetBusy(true);
            DeviceList.Items.Clear();
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(WorkerSearch);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SearchFinshed);
            _worker.RunWorkerAsync();
        }

        private void SearchFinshed(object sender, RunWorkerCompletedEventArgs e)
        {
            // On error the list stays empty, because it was cleared when the search began.
            if (e.Error != null)
            {
                SetBusy(false);
                MessageBox.Show(e.Error.Message, "Search failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            foreach (Quabera.BtDevice dev in _btdevices)
            {
                DeviceList.Items.Add(dev);
            }
            if (DeviceList.Items.Count > 0)
            {
                // Selecting the first entry sets the Device value through the SelectedIndexChanged
                // handler.
                DeviceList.SelectedIndex = 0;
            }
            SetBusy(false);

        }

        private void WorkerSearch(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and only stores the result. The list box is filled on the UI
            // thread in SearchFinshed.
            _btdevices = Quabera.BtDevice.GetBtDevices(_reader);
        }

        private void SetBusy(bool busy)
        {
            pictureBox.Visible = busy;
            // Disabling the panel blocks the list and all three buttons, so no second worker can
            // be started from them while one runs.
            tableLayoutPanel1.Enabled = !busy;
        }

        private void RefreshButton_Click(object sender, EventArgs e)
        {
            SearchDevices();
        }

        private void BtSelectForm_Resize(object sender, EventArgs e)
        {
            pictureBox.Left = (ClientRectangle.Width - pictureBox.Width) / 2;
            pictureBox.Top = (ClientRectangle.Height - pictureBox.Height) / 2;
        }

        private void BtSelectForm_Shown(object sender, EventArgs e)
        {
            SearchDevices();
        }
        private System.Windows.Forms.ListBox DeviceList;
        private System.Windows.Forms.Button CancelButton;
        private System.Windows.Forms.Button ConnectButton;
        private System.Windows.Forms.Button RefreshButton;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Disposes resources used by this form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BtSelectForm));
            this.DeviceList = new System.Windows.Forms.ListBox();
            this.CancelButton = new System.Windows.Forms.Button();
            this.ConnectButton = new System.Windows.Forms.Button();
            this.RefreshButton = new System.Windows.Forms.Button();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // DeviceList
            // 
            this.DeviceList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DeviceList.FormattingEnabled = true;
            this.DeviceList.Location = new System.Drawing.Point(3, 3);
            this.DeviceList.Name = "DeviceList";
            this.DeviceList.Size = new System.Drawing.Size(378, 205);
            this.DeviceList.TabIndex = 0;
            this.DeviceList.SelectedIndexChanged += new System.EventHandler(this.DeviceList_SelectedIndexChanged);
            // 
            // CancelButton
            // 
            this.CancelButton.Location = new System.Drawing.Point(229, 3);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(70, 25);
            this.CancelButton.TabIndex = 1;
            this.CancelButton.Text = "Cancel";
            this.CancelButton.UseVisualStyleBackColor = true;
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // ConnectButton
            // 
            this.ConnectButton.Location = new System.Drawing.Point(305, 3);
            this.ConnectButton.Name = "ConnectButton";
            this.ConnectButton.Size = new System.Drawing.Size(70, 25);
            this.ConnectButton.TabIndex = 2;
            this.ConnectButton.Text = "Connect";
            this.ConnectButton.UseVisualStyleBackColor = true;
            this.ConnectButton.Click += new System.EventHandler(this.ConnectButton_Click);
            // 
            // RefreshButton
            // 
            this.RefreshButton.Location = new System.Drawing.Point(153, 3);
            this.RefreshButton.Name = "RefreshButton";
            this.RefreshButton.Size = new System.Drawing.Size(70, 25);
            this.RefreshButton.TabIndex = 3;
            this.RefreshButton.Text = "Refresh";
            this.RefreshButton.UseVisualStyleBackColor = true;
            this.RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
            // 
            // pictureBox
            // 
            this.pictureBox.BackColor = System.Drawing.SystemColors.Window;
            this.pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox.Image")));
            this.pictureBox.Location = new System.Drawing.Point(0, 0);
            this.pictureBox.MinimumSize = new System.Drawing.Size(40, 40);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(40, 40);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox.TabIndex = 4;
            this.pictureBox.TabStop = false;
            this.pictureBox.Visible = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.DeviceList, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(384, 261);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.ConnectButton);
            this.flowLayoutPanel1.Controls.Add(this.CancelButton);
            this.flowLayoutPanel1.Controls.Add(this.RefreshButton);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 214);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(378, 44);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // BtSelectForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 261);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(400, 300);
            this.Name = "BtSelectForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Bluetooth Device";
            this.Shown += new System.EventHandler(this.BtSelectForm_Shown);
            this.Resize += new System.EventHandler(this.BtSelectForm_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
