namespace SMan
{
    partial class DiscoveryForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiscoveryForm));
            this.ReaderList = new System.Windows.Forms.ListBox();
            this.ButtonConnect = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.statusLabel = new System.Windows.Forms.Label();
            this.flowLayoutPanelipAdr = new System.Windows.Forms.FlowLayoutPanel();
            this.Label_IpAdr = new System.Windows.Forms.Label();
            this.ButtonTextBoxIpAdr = new Quabera.ButtonTextBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.ButtonTerminal = new System.Windows.Forms.Button();
            this.ButtonAbort = new System.Windows.Forms.Button();
            this.ButtonOptions = new System.Windows.Forms.Button();
            this.ShowManualEnterIpAdr = new System.Windows.Forms.Label();
            this.ComboBoxBaudrate = new System.Windows.Forms.ComboBox();
            this.searchWorker = new System.ComponentModel.BackgroundWorker();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.groupBoxBaudrate = new System.Windows.Forms.GroupBox();
            this.groupBoxDiscoverOptions = new System.Windows.Forms.GroupBox();
            this.checkedListBoxInterfaces = new System.Windows.Forms.CheckedListBox();
            this.groupBoxInitStrategy = new System.Windows.Forms.GroupBox();
            this.checkedListBoxInitStrategy = new System.Windows.Forms.CheckedListBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanelipAdr.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.groupBoxBaudrate.SuspendLayout();
            this.groupBoxDiscoverOptions.SuspendLayout();
            this.groupBoxInitStrategy.SuspendLayout();
            this.SuspendLayout();
            // 
            // ReaderList
            // 
            this.ReaderList.BackColor = System.Drawing.Color.Gainsboro;
            this.ReaderList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ReaderList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ReaderList.Font = new System.Drawing.Font("Liberation Mono", 8.85F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ReaderList.FormattingEnabled = true;
            this.ReaderList.ItemHeight = 14;
            this.ReaderList.Location = new System.Drawing.Point(4, 17);
            this.ReaderList.Margin = new System.Windows.Forms.Padding(4);
            this.ReaderList.Name = "ReaderList";
            this.ReaderList.Size = new System.Drawing.Size(350, 210);
            this.ReaderList.Sorted = true;
            this.ReaderList.TabIndex = 0;
            this.ReaderList.UseCustomTabOffsets = true;
            this.ReaderList.SelectedIndexChanged += new System.EventHandler(this.ReaderList_SelectedIndexChanged);
            // 
            // ButtonConnect
            // 
            this.ButtonConnect.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ButtonConnect.Enabled = false;
            this.ButtonConnect.Location = new System.Drawing.Point(427, 8);
            this.ButtonConnect.Name = "ButtonConnect";
            this.ButtonConnect.Size = new System.Drawing.Size(70, 23);
            this.ButtonConnect.TabIndex = 4;
            this.ButtonConnect.Text = "Connect";
            this.ButtonConnect.UseVisualStyleBackColor = true;
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(199, 8);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(70, 23);
            this.ButtonCancel.TabIndex = 3;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.statusLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.ReaderList, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanelipAdr, 0, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(358, 259);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new System.Drawing.Point(3, 0);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(62, 13);
            this.statusLabel.TabIndex = 6;
            this.statusLabel.Text = "searching...";
            // 
            // flowLayoutPanelipAdr
            // 
            this.flowLayoutPanelipAdr.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanelipAdr.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanelipAdr.Controls.Add(this.Label_IpAdr);
            this.flowLayoutPanelipAdr.Controls.Add(this.ButtonTextBoxIpAdr);
            this.flowLayoutPanelipAdr.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelipAdr.Location = new System.Drawing.Point(0, 231);
            this.flowLayoutPanelipAdr.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanelipAdr.Name = "flowLayoutPanelipAdr";
            this.flowLayoutPanelipAdr.Size = new System.Drawing.Size(358, 28);
            this.flowLayoutPanelipAdr.TabIndex = 8;
            // 
            // Label_IpAdr
            // 
            this.Label_IpAdr.AutoSize = true;
            this.Label_IpAdr.Dock = System.Windows.Forms.DockStyle.Left;
            this.Label_IpAdr.Location = new System.Drawing.Point(0, 5);
            this.Label_IpAdr.Margin = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.Label_IpAdr.Name = "Label_IpAdr";
            this.Label_IpAdr.Size = new System.Drawing.Size(64, 21);
            this.Label_IpAdr.TabIndex = 7;
            this.Label_IpAdr.Text = "IP Address: ";
            // 
            // ButtonTextBoxIpAdr
            // 
            this.ButtonTextBoxIpAdr.BackColor = System.Drawing.SystemColors.Window;
            // 
            // ButtonTextBoxIpAdr.Button
            // 
            this.ButtonTextBoxIpAdr.Button.BackColor = System.Drawing.SystemColors.Control;
            this.ButtonTextBoxIpAdr.Button.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ButtonTextBoxIpAdr.Button.Cursor = System.Windows.Forms.Cursors.Default;
            this.ButtonTextBoxIpAdr.Button.Dock = System.Windows.Forms.DockStyle.Right;
            this.ButtonTextBoxIpAdr.Button.FlatAppearance.BorderSize = 0;
            this.ButtonTextBoxIpAdr.Button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ButtonTextBoxIpAdr.Button.Image = ((System.Drawing.Image)(resources.GetObject("ButtonTextBoxIpAdr.Button.Image")));
            this.ButtonTextBoxIpAdr.Button.Location = new System.Drawing.Point(75, -1);
            this.ButtonTextBoxIpAdr.Button.Name = "";
            this.ButtonTextBoxIpAdr.Button.Size = new System.Drawing.Size(21, 18);
            this.ButtonTextBoxIpAdr.Button.TabIndex = 0;
            this.ButtonTextBoxIpAdr.Button.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.ButtonTextBoxIpAdr.Button.UseVisualStyleBackColor = false;
            this.ButtonTextBoxIpAdr.Button.Click += new System.EventHandler(this.ButtonTextBoxIpAdr_Button_Click);
            this.ButtonTextBoxIpAdr.Location = new System.Drawing.Point(67, 3);
            this.ButtonTextBoxIpAdr.Name = "ButtonTextBoxIpAdr";
            this.ButtonTextBoxIpAdr.Size = new System.Drawing.Size(100, 20);
            this.ButtonTextBoxIpAdr.TabIndex = 6;
            this.ButtonTextBoxIpAdr.TextChanged += new System.EventHandler(this.ButtonTextBoxIpAdr_TextChanged);
            this.ButtonTextBoxIpAdr.Enter += new System.EventHandler(this.ButtonTextBoxIpAdr_Enter);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.ButtonConnect);
            this.flowLayoutPanel1.Controls.Add(this.ButtonTerminal);
            this.flowLayoutPanel1.Controls.Add(this.ButtonAbort);
            this.flowLayoutPanel1.Controls.Add(this.ButtonCancel);
            this.flowLayoutPanel1.Controls.Add(this.ButtonOptions);
            this.flowLayoutPanel1.Controls.Add(this.ShowManualEnterIpAdr);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 261);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(30, 3, 3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(5);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(510, 39);
            this.flowLayoutPanel1.TabIndex = 2;
            // 
            // ButtonTerminal
            // 
            this.ButtonTerminal.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.ButtonTerminal.Enabled = false;
            this.ButtonTerminal.Location = new System.Drawing.Point(351, 8);
            this.ButtonTerminal.Name = "ButtonTerminal";
            this.ButtonTerminal.Size = new System.Drawing.Size(70, 23);
            this.ButtonTerminal.TabIndex = 1;
            this.ButtonTerminal.Text = "Terminal Mode";
            this.toolTip1.SetToolTip(this.ButtonTerminal, "Start in Terminal Mode\n\rNo initialization of the device");
            this.ButtonTerminal.UseVisualStyleBackColor = true;
            this.ButtonTerminal.Visible = false;
            // 
            // ButtonAbort
            // 
            this.ButtonAbort.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this.ButtonAbort.Location = new System.Drawing.Point(275, 8);
            this.ButtonAbort.Name = "ButtonAbort";
            this.ButtonAbort.Size = new System.Drawing.Size(70, 23);
            this.ButtonAbort.TabIndex = 5;
            this.ButtonAbort.Text = "Exit";
            this.toolTip1.SetToolTip(this.ButtonAbort, "Exit Application");
            this.ButtonAbort.UseVisualStyleBackColor = true;
            this.ButtonAbort.Visible = false;
            // 
            // ButtonOptions
            // 
            this.ButtonOptions.Location = new System.Drawing.Point(123, 8);
            this.ButtonOptions.Name = "ButtonOptions";
            this.ButtonOptions.Size = new System.Drawing.Size(70, 23);
            this.ButtonOptions.TabIndex = 2;
            this.ButtonOptions.Text = "Options";
            this.ButtonOptions.UseVisualStyleBackColor = true;
            this.ButtonOptions.Visible = false;
            this.ButtonOptions.Click += new System.EventHandler(this.ButtonOptions_Click);
            // 
            // ShowManualEnterIpAdr
            // 
            this.ShowManualEnterIpAdr.AutoSize = true;
            this.ShowManualEnterIpAdr.Cursor = System.Windows.Forms.Cursors.Cross;
            this.ShowManualEnterIpAdr.Dock = System.Windows.Forms.DockStyle.Left;
            this.ShowManualEnterIpAdr.Location = new System.Drawing.Point(94, 5);
            this.ShowManualEnterIpAdr.Name = "ShowManualEnterIpAdr";
            this.ShowManualEnterIpAdr.Size = new System.Drawing.Size(23, 29);
            this.ShowManualEnterIpAdr.TabIndex = 7;
            this.ShowManualEnterIpAdr.Text = "  IP";
            this.ShowManualEnterIpAdr.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip1.SetToolTip(this.ShowManualEnterIpAdr, "Enable manual entry of IP address");
            this.ShowManualEnterIpAdr.Click += new System.EventHandler(this.ShowManualEnterIpAdr_Click);
            // 
            // ComboBoxBaudrate
            // 
            this.ComboBoxBaudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxBaudrate.FormattingEnabled = true;
            this.ComboBoxBaudrate.Items.AddRange(new object[] {
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.ComboBoxBaudrate.Location = new System.Drawing.Point(10, 18);
            this.ComboBoxBaudrate.Margin = new System.Windows.Forms.Padding(0, 2, 1, 1);
            this.ComboBoxBaudrate.Name = "ComboBoxBaudrate";
            this.ComboBoxBaudrate.Size = new System.Drawing.Size(80, 21);
            this.ComboBoxBaudrate.TabIndex = 6;
            // 
            // searchWorker
            // 
            this.searchWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.SearchWorker_DoWork);
            this.searchWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.SearchWorker_RunWorkerCompleted);
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.Color.Gainsboro;
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(3, 3, 3, 5);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.Color.Gainsboro;
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxBaudrate);
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxDiscoverOptions);
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxInitStrategy);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tableLayoutPanel1);
            this.splitContainer1.Size = new System.Drawing.Size(510, 261);
            this.splitContainer1.SplitterDistance = 146;
            this.splitContainer1.TabIndex = 6;
            // 
            // groupBoxBaudrate
            // 
            this.groupBoxBaudrate.AutoSize = true;
            this.groupBoxBaudrate.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBoxBaudrate.Controls.Add(this.ComboBoxBaudrate);
            this.groupBoxBaudrate.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBoxBaudrate.Location = new System.Drawing.Point(0, 122);
            this.groupBoxBaudrate.MinimumSize = new System.Drawing.Size(128, 50);
            this.groupBoxBaudrate.Name = "groupBoxBaudrate";
            this.groupBoxBaudrate.Size = new System.Drawing.Size(144, 56);
            this.groupBoxBaudrate.TabIndex = 2;
            this.groupBoxBaudrate.TabStop = false;
            this.groupBoxBaudrate.Text = "Baudrate";
            this.groupBoxBaudrate.Visible = false;
            // 
            // groupBoxDiscoverOptions
            // 
            this.groupBoxDiscoverOptions.Controls.Add(this.checkedListBoxInterfaces);
            this.groupBoxDiscoverOptions.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxDiscoverOptions.Location = new System.Drawing.Point(0, 0);
            this.groupBoxDiscoverOptions.MinimumSize = new System.Drawing.Size(128, 0);
            this.groupBoxDiscoverOptions.Name = "groupBoxDiscoverOptions";
            this.groupBoxDiscoverOptions.Padding = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.groupBoxDiscoverOptions.Size = new System.Drawing.Size(144, 120);
            this.groupBoxDiscoverOptions.TabIndex = 1;
            this.groupBoxDiscoverOptions.TabStop = false;
            this.groupBoxDiscoverOptions.Text = "Discover Options";
            // 
            // checkedListBoxInterfaces
            // 
            this.checkedListBoxInterfaces.BackColor = System.Drawing.Color.Gainsboro;
            this.checkedListBoxInterfaces.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.checkedListBoxInterfaces.CheckOnClick = true;
            this.checkedListBoxInterfaces.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkedListBoxInterfaces.FormattingEnabled = true;
            this.checkedListBoxInterfaces.Items.AddRange(new object[] {
            "Serial",
            "USB",
            "Network",
            "Bluetooth Out",
            "Bluetooth In"});
            this.checkedListBoxInterfaces.Location = new System.Drawing.Point(10, 16);
            this.checkedListBoxInterfaces.Name = "checkedListBoxInterfaces";
            this.checkedListBoxInterfaces.Size = new System.Drawing.Size(131, 90);
            this.checkedListBoxInterfaces.TabIndex = 3;
            this.checkedListBoxInterfaces.SelectedIndexChanged += new System.EventHandler(this.checkedListBoxInterfaces_SelectedIndexChanged);
            // 
            // groupBoxInitStrategy
            // 
            this.groupBoxInitStrategy.AutoSize = true;
            this.groupBoxInitStrategy.Controls.Add(this.checkedListBoxInitStrategy);
            this.groupBoxInitStrategy.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBoxInitStrategy.Location = new System.Drawing.Point(0, 178);
            this.groupBoxInitStrategy.Margin = new System.Windows.Forms.Padding(3, 5, 3, 3);
            this.groupBoxInitStrategy.MinimumSize = new System.Drawing.Size(128, 0);
            this.groupBoxInitStrategy.Name = "groupBoxInitStrategy";
            this.groupBoxInitStrategy.Padding = new System.Windows.Forms.Padding(10, 5, 3, 3);
            this.groupBoxInitStrategy.Size = new System.Drawing.Size(144, 81);
            this.groupBoxInitStrategy.TabIndex = 0;
            this.groupBoxInitStrategy.TabStop = false;
            this.groupBoxInitStrategy.Text = "Init Strategy for RS232";
            this.groupBoxInitStrategy.Visible = false;
            // 
            // checkedListBoxInitStrategy
            // 
            this.checkedListBoxInitStrategy.BackColor = System.Drawing.Color.Gainsboro;
            this.checkedListBoxInitStrategy.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.checkedListBoxInitStrategy.CheckOnClick = true;
            this.checkedListBoxInitStrategy.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkedListBoxInitStrategy.FormattingEnabled = true;
            this.checkedListBoxInitStrategy.Items.AddRange(new object[] {
            "Find Fastest",
            "Detect Current",
            "Assume Selected"});
            this.checkedListBoxInitStrategy.Location = new System.Drawing.Point(10, 18);
            this.checkedListBoxInitStrategy.Name = "checkedListBoxInitStrategy";
            this.checkedListBoxInitStrategy.Size = new System.Drawing.Size(131, 60);
            this.checkedListBoxInitStrategy.TabIndex = 3;
            this.checkedListBoxInitStrategy.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBoxInitStrategy_ItemCheck);
            this.checkedListBoxInitStrategy.SelectedIndexChanged += new System.EventHandler(this.checkedListBoxInitStrategy_SelectedIndexChanged);
            // 
            // DiscoveryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(510, 300);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 200);
            this.Name = "DiscoveryForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "fenveLix Device Discovery";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DiscoveryForm_FormClosed);
            this.Load += new System.EventHandler(this.DiscoveryForm_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanelipAdr.ResumeLayout(false);
            this.flowLayoutPanelipAdr.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.groupBoxBaudrate.ResumeLayout(false);
            this.groupBoxDiscoverOptions.ResumeLayout(false);
            this.groupBoxInitStrategy.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListBox ReaderList;
        private System.Windows.Forms.Button ButtonConnect;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.ComponentModel.BackgroundWorker searchWorker;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.ToolTip toolTip1;
        public System.Windows.Forms.Button ButtonOptions;
        public System.Windows.Forms.Button ButtonTerminal;
        public System.Windows.Forms.Button ButtonAbort;
        public System.Windows.Forms.ComboBox ComboBoxBaudrate;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.GroupBox groupBoxInitStrategy;
        private System.Windows.Forms.GroupBox groupBoxDiscoverOptions;
        private System.Windows.Forms.GroupBox groupBoxBaudrate;
        private System.Windows.Forms.CheckedListBox checkedListBoxInterfaces;
        public System.Windows.Forms.CheckedListBox checkedListBoxInitStrategy;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelipAdr;
        private System.Windows.Forms.Label Label_IpAdr;
        private Quabera.ButtonTextBox ButtonTextBoxIpAdr;
        private System.Windows.Forms.Label ShowManualEnterIpAdr;
    }
}
