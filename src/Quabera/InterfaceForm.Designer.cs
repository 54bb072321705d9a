namespace Quabera
{
    partial class InterfaceForm
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.Rs232GroupBox = new System.Windows.Forms.GroupBox();
            this.BaudRateComboBox = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.UsbGroupBox = new System.Windows.Forms.GroupBox();
            this.UsbInterfaceModeComboBox = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.HidCcComboBox = new System.Windows.Forms.ComboBox();
            this.WirelessGroupBox = new System.Windows.Forms.GroupBox();
            this.WifiClientPanel = new System.Windows.Forms.Panel();
            this.WifiSsidTextBox = new System.Windows.Forms.TextBox();
            this.SsidLabel = new System.Windows.Forms.Label();
            this.SelectSsidButton = new System.Windows.Forms.Button();
            this.WirelessOpModeComboBox = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.NetworkGroupBox = new System.Windows.Forms.GroupBox();
            this.NetworkFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.EthernetGroupBox = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.DhcpRadioButton = new System.Windows.Forms.RadioButton();
            this.StaticRadioButton = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.IPTextBox = new System.Windows.Forms.TextBox();
            this.NetmaskTextBox = new System.Windows.Forms.TextBox();
            this.GatewayTextBox = new System.Windows.Forms.TextBox();
            this.RndisGroupBox = new System.Windows.Forms.GroupBox();
            this.RndisNetAddrPanel = new System.Windows.Forms.Panel();
            this.label11 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.RndisNetAddrSection3TextBox = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.PortPanel = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.PortTextBox = new System.Windows.Forms.TextBox();
            this.ButtonPanel = new System.Windows.Forms.Panel();
            this.IForm_CancelButton = new System.Windows.Forms.Button();
            this.OkButton = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.SelectSsidButtonToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.flowLayoutPanel.SuspendLayout();
            this.Rs232GroupBox.SuspendLayout();
            this.UsbGroupBox.SuspendLayout();
            this.WirelessGroupBox.SuspendLayout();
            this.WifiClientPanel.SuspendLayout();
            this.NetworkGroupBox.SuspendLayout();
            this.NetworkFlowLayoutPanel.SuspendLayout();
            this.EthernetGroupBox.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panel2.SuspendLayout();
            this.RndisGroupBox.SuspendLayout();
            this.RndisNetAddrPanel.SuspendLayout();
            this.PortPanel.SuspendLayout();
            this.ButtonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.AutoSize = true;
            this.flowLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel.Controls.Add(this.Rs232GroupBox);
            this.flowLayoutPanel.Controls.Add(this.UsbGroupBox);
            this.flowLayoutPanel.Controls.Add(this.WirelessGroupBox);
            this.flowLayoutPanel.Controls.Add(this.NetworkGroupBox);
            this.flowLayoutPanel.Controls.Add(this.ButtonPanel);
            this.flowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel.Location = new System.Drawing.Point(12, 12);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Size = new System.Drawing.Size(341, 595);
            this.flowLayoutPanel.TabIndex = 0;
            // 
            // Rs232GroupBox
            // 
            this.Rs232GroupBox.Controls.Add(this.BaudRateComboBox);
            this.Rs232GroupBox.Controls.Add(this.label8);
            this.Rs232GroupBox.Location = new System.Drawing.Point(3, 3);
            this.Rs232GroupBox.Margin = new System.Windows.Forms.Padding(3, 3, 23, 3);
            this.Rs232GroupBox.Name = "Rs232GroupBox";
            this.Rs232GroupBox.Padding = new System.Windows.Forms.Padding(3, 9, 3, 3);
            this.Rs232GroupBox.Size = new System.Drawing.Size(313, 54);
            this.Rs232GroupBox.TabIndex = 1;
            this.Rs232GroupBox.TabStop = false;
            this.Rs232GroupBox.Text = "RS232";
            // 
            // BaudRateComboBox
            // 
            this.BaudRateComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.BaudRateComboBox.AutoCompleteCustomSource.AddRange(new string[] {
            "USB CDC + HID",
            "USB CDC + MSD",
            "USB TCP/IP",
            "USB TCP/IP + MSD"});
            this.BaudRateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.BaudRateComboBox.FormattingEnabled = true;
            this.BaudRateComboBox.Items.AddRange(new object[] {
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.BaudRateComboBox.Location = new System.Drawing.Point(152, 20);
            this.BaudRateComboBox.Margin = new System.Windows.Forms.Padding(3, 3, 15, 3);
            this.BaudRateComboBox.Name = "BaudRateComboBox";
            this.BaudRateComboBox.Size = new System.Drawing.Size(140, 21);
            this.BaudRateComboBox.TabIndex = 31;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(10, 26);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(58, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "Baud Rate";
            // 
            // UsbGroupBox
            // 
            this.UsbGroupBox.Controls.Add(this.UsbInterfaceModeComboBox);
            this.UsbGroupBox.Controls.Add(this.label10);
            this.UsbGroupBox.Controls.Add(this.label3);
            this.UsbGroupBox.Controls.Add(this.HidCcComboBox);
            this.UsbGroupBox.Location = new System.Drawing.Point(3, 63);
            this.UsbGroupBox.Margin = new System.Windows.Forms.Padding(3, 3, 23, 3);
            this.UsbGroupBox.Name = "UsbGroupBox";
            this.UsbGroupBox.Size = new System.Drawing.Size(313, 71);
            this.UsbGroupBox.TabIndex = 3;
            this.UsbGroupBox.TabStop = false;
            this.UsbGroupBox.Text = "USB";
            // 
            // UsbInterfaceModeComboBox
            // 
            this.UsbInterfaceModeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.UsbInterfaceModeComboBox.AutoCompleteCustomSource.AddRange(new string[] {
            "USB CDC + HID",
            "USB CDC + MSD",
            "USB TCP/IP",
            "USB TCP/IP + MSD"});
            this.UsbInterfaceModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.UsbInterfaceModeComboBox.FormattingEnabled = true;
            this.UsbInterfaceModeComboBox.Location = new System.Drawing.Point(152, 15);
            this.UsbInterfaceModeComboBox.Margin = new System.Windows.Forms.Padding(3, 3, 15, 3);
            this.UsbInterfaceModeComboBox.Name = "UsbInterfaceModeComboBox";
            this.UsbInterfaceModeComboBox.Size = new System.Drawing.Size(140, 21);
            this.UsbInterfaceModeComboBox.TabIndex = 29;
            this.UsbInterfaceModeComboBox.SelectedIndexChanged += new System.EventHandler(this.UsbInterfaceModeComboBox_SelectedIndexChanged);
            // 
            // label10
            // 
            this.label10.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(7, 42);
            this.label10.Name = "label10";
            this.label10.Padding = new System.Windows.Forms.Padding(3);
            this.label10.Size = new System.Drawing.Size(93, 19);
            this.label10.TabIndex = 28;
            this.label10.Text = "Keyboard Layout";
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 16);
            this.label3.Name = "label3";
            this.label3.Padding = new System.Windows.Forms.Padding(3);
            this.label3.Size = new System.Drawing.Size(85, 19);
            this.label3.TabIndex = 28;
            this.label3.Text = "Interface Mode";
            // 
            // HidCcComboBox
            // 
            this.HidCcComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.HidCcComboBox.Location = new System.Drawing.Point(152, 42);
            this.HidCcComboBox.Margin = new System.Windows.Forms.Padding(3, 3, 15, 3);
            this.HidCcComboBox.Name = "HidCcComboBox";
            this.HidCcComboBox.Size = new System.Drawing.Size(140, 21);
            this.HidCcComboBox.TabIndex = 30;
            // 
            // WirelessGroupBox
            // 
            this.WirelessGroupBox.AutoSize = true;
            this.WirelessGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.WirelessGroupBox.Controls.Add(this.WifiClientPanel);
            this.WirelessGroupBox.Controls.Add(this.WirelessOpModeComboBox);
            this.WirelessGroupBox.Controls.Add(this.label12);
            this.WirelessGroupBox.Location = new System.Drawing.Point(3, 140);
            this.WirelessGroupBox.MinimumSize = new System.Drawing.Size(313, 0);
            this.WirelessGroupBox.Name = "WirelessGroupBox";
            this.WirelessGroupBox.Padding = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.WirelessGroupBox.Size = new System.Drawing.Size(313, 86);
            this.WirelessGroupBox.TabIndex = 18;
            this.WirelessGroupBox.TabStop = false;
            this.WirelessGroupBox.Text = "Wireless";
            // 
            // WifiClientPanel
            // 
            this.WifiClientPanel.Controls.Add(this.WifiSsidTextBox);
            this.WifiClientPanel.Controls.Add(this.SsidLabel);
            this.WifiClientPanel.Controls.Add(this.SelectSsidButton);
            this.WifiClientPanel.Location = new System.Drawing.Point(6, 41);
            this.WifiClientPanel.Margin = new System.Windows.Forms.Padding(0);
            this.WifiClientPanel.Name = "WlanStationPanel";
            this.WifiClientPanel.Size = new System.Drawing.Size(301, 32);
            this.WifiClientPanel.TabIndex = 34;
            this.WifiClientPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.WifiClientPanel_MouseMove);
            // 
            // WifiSsidTextBox
            // 
            this.WifiSsidTextBox.Location = new System.Drawing.Point(107, 9);
            this.WifiSsidTextBox.Name = "WlanSsidTextBox";
            this.WifiSsidTextBox.ReadOnly = true;
            this.WifiSsidTextBox.Size = new System.Drawing.Size(141, 20);
            this.WifiSsidTextBox.TabIndex = 34;
            // 
            // SsidLabel
            // 
            this.SsidLabel.AutoSize = true;
            this.SsidLabel.Location = new System.Drawing.Point(4, 11);
            this.SsidLabel.Name = "SsidLabel";
            this.SsidLabel.Size = new System.Drawing.Size(59, 13);
            this.SsidLabel.TabIndex = 0;
            this.SsidLabel.Text = "Connect to";
            // 
            // SelectSsidButton
            // 
            this.SelectSsidButton.Location = new System.Drawing.Point(258, 7);
            this.SelectSsidButton.Margin = new System.Windows.Forms.Padding(3, 3, 20, 3);
            this.SelectSsidButton.Name = "SelectSsidButton";
            this.SelectSsidButton.Size = new System.Drawing.Size(29, 23);
            this.SelectSsidButton.TabIndex = 33;
            this.SelectSsidButton.Text = "...";
            this.SelectSsidButtonToolTip.SetToolTip(this.SelectSsidButton, "Scan for available WiFi access points and choose one to connect to.");
            this.SelectSsidButton.UseVisualStyleBackColor = true;
            this.SelectSsidButton.Click += new System.EventHandler(this.SelectWlanButton_Click);
            // 
            // WirelessOpModeComboBox
            // 
            this.WirelessOpModeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.WirelessOpModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.WirelessOpModeComboBox.FormattingEnabled = true;
            this.WirelessOpModeComboBox.Location = new System.Drawing.Point(113, 17);
            this.WirelessOpModeComboBox.Margin = new System.Windows.Forms.Padding(3, 6, 15, 0);
            this.WirelessOpModeComboBox.MinimumSize = new System.Drawing.Size(180, 0);
            this.WirelessOpModeComboBox.Name = "WirelessOpModeComboBox";
            this.WirelessOpModeComboBox.Size = new System.Drawing.Size(180, 21);
            this.WirelessOpModeComboBox.TabIndex = 31;
            this.WirelessOpModeComboBox.SelectedIndexChanged += new System.EventHandler(this.WirelessOpModeComboBox_SelectedIndexChanged);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(10, 20);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(83, 13);
            this.label12.TabIndex = 0;
            this.label12.Text = "Operation Mode";
            // 
            // NetworkGroupBox
            // 
            this.NetworkGroupBox.AutoSize = true;
            this.NetworkGroupBox.Controls.Add(this.NetworkFlowLayoutPanel);
            this.NetworkGroupBox.Location = new System.Drawing.Point(3, 232);
            this.NetworkGroupBox.Margin = new System.Windows.Forms.Padding(3, 3, 23, 6);
            this.NetworkGroupBox.Name = "NetworkGroupBox";
            this.NetworkGroupBox.Padding = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.NetworkGroupBox.Size = new System.Drawing.Size(315, 310);
            this.NetworkGroupBox.TabIndex = 2;
            this.NetworkGroupBox.TabStop = false;
            this.NetworkGroupBox.Text = "Network";
            // 
            // NetworkFlowLayoutPanel
            // 
            this.NetworkFlowLayoutPanel.AutoSize = true;
            this.NetworkFlowLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.NetworkFlowLayoutPanel.BackColor = System.Drawing.SystemColors.Control;
            this.NetworkFlowLayoutPanel.Controls.Add(this.EthernetGroupBox);
            this.NetworkFlowLayoutPanel.Controls.Add(this.RndisGroupBox);
            this.NetworkFlowLayoutPanel.Controls.Add(this.PortPanel);
            this.NetworkFlowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.NetworkFlowLayoutPanel.Location = new System.Drawing.Point(6, 19);
            this.NetworkFlowLayoutPanel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 6);
            this.NetworkFlowLayoutPanel.Name = "NetworkFlowLayoutPanel";
            this.NetworkFlowLayoutPanel.Size = new System.Drawing.Size(303, 272);
            this.NetworkFlowLayoutPanel.TabIndex = 3;
            // 
            // EthernetGroupBox
            // 
            this.EthernetGroupBox.AutoSize = true;
            this.EthernetGroupBox.Controls.Add(this.tableLayoutPanel2);
            this.EthernetGroupBox.Location = new System.Drawing.Point(3, 3);
            this.EthernetGroupBox.Name = "EthernetGroupBox";
            this.EthernetGroupBox.Padding = new System.Windows.Forms.Padding(0, 3, 3, 0);
            this.EthernetGroupBox.Size = new System.Drawing.Size(297, 168);
            this.EthernetGroupBox.TabIndex = 0;
            this.EthernetGroupBox.TabStop = false;
            this.EthernetGroupBox.Text = "Ethernet";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 48.45361F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 51.54639F));
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel2, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.label4, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.label5, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.label6, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.IPTextBox, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.NetmaskTextBox, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.GatewayTextBox, 1, 3);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(4, 19);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 4;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 54.44444F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 45.55556F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 31F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 31F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(287, 133);
            this.tableLayoutPanel2.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 9);
            this.label1.Margin = new System.Windows.Forms.Padding(3);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(3);
            this.label1.Size = new System.Drawing.Size(133, 19);
            this.label1.TabIndex = 19;
            this.label1.Text = "Network Configuration";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.Controls.Add(this.DhcpRadioButton);
            this.panel2.Controls.Add(this.StaticRadioButton);
            this.panel2.Location = new System.Drawing.Point(139, 6);
            this.panel2.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(148, 26);
            this.panel2.TabIndex = 21;
            // 
            // DhcpRadioButton
            // 
            this.DhcpRadioButton.AutoSize = true;
            this.DhcpRadioButton.Location = new System.Drawing.Point(75, 8);
            this.DhcpRadioButton.Name = "DhcpRadioButton";
            this.DhcpRadioButton.Size = new System.Drawing.Size(55, 17);
            this.DhcpRadioButton.TabIndex = 3;
            this.DhcpRadioButton.TabStop = true;
            this.DhcpRadioButton.Text = "DHCP";
            this.DhcpRadioButton.UseVisualStyleBackColor = true;
            this.DhcpRadioButton.CheckedChanged += new System.EventHandler(this.DhcpRadioButton_CheckedChanged);
            // 
            // StaticRadioButton
            // 
            this.StaticRadioButton.AutoSize = true;
            this.StaticRadioButton.Location = new System.Drawing.Point(3, 8);
            this.StaticRadioButton.Name = "StaticRadioButton";
            this.StaticRadioButton.Size = new System.Drawing.Size(52, 17);
            this.StaticRadioButton.TabIndex = 2;
            this.StaticRadioButton.TabStop = true;
            this.StaticRadioButton.Text = "Static";
            this.StaticRadioButton.UseVisualStyleBackColor = true;
            this.StaticRadioButton.CheckedChanged += new System.EventHandler(this.StaticRadioButton_CheckedChanged);
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 44);
            this.label4.Name = "label4";
            this.label4.Padding = new System.Windows.Forms.Padding(3);
            this.label4.Size = new System.Drawing.Size(133, 19);
            this.label4.TabIndex = 22;
            this.label4.Text = "IP Address";
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(3, 75);
            this.label5.Name = "label5";
            this.label5.Padding = new System.Windows.Forms.Padding(3);
            this.label5.Size = new System.Drawing.Size(133, 19);
            this.label5.TabIndex = 23;
            this.label5.Text = "Netmask";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(3, 107);
            this.label6.Name = "label6";
            this.label6.Padding = new System.Windows.Forms.Padding(3);
            this.label6.Size = new System.Drawing.Size(133, 19);
            this.label6.TabIndex = 24;
            this.label6.Text = "Gateway";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // IPTextBox
            // 
            this.IPTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.IPTextBox.Location = new System.Drawing.Point(139, 43);
            this.IPTextBox.Margin = new System.Windows.Forms.Padding(0, 3, 15, 3);
            this.IPTextBox.Name = "IPTextBox";
            this.IPTextBox.Size = new System.Drawing.Size(133, 20);
            this.IPTextBox.TabIndex = 26;
            this.IPTextBox.TextChanged += new System.EventHandler(this.IPTextBox_TextChanged);
            this.IPTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.IPTextBox_KeyPress);
            this.IPTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.IPTextBox_Validating);
            // 
            // NetmaskTextBox
            // 
            this.NetmaskTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.NetmaskTextBox.Location = new System.Drawing.Point(139, 74);
            this.NetmaskTextBox.Margin = new System.Windows.Forms.Padding(0, 3, 15, 3);
            this.NetmaskTextBox.Name = "NetmaskTextBox";
            this.NetmaskTextBox.Size = new System.Drawing.Size(133, 20);
            this.NetmaskTextBox.TabIndex = 27;
            this.NetmaskTextBox.TextChanged += new System.EventHandler(this.IPTextBox_TextChanged);
            this.NetmaskTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.IPTextBox_KeyPress);
            this.NetmaskTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.NetmaskTextBox_Validating);
            // 
            // GatewayTextBox
            // 
            this.GatewayTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.GatewayTextBox.Location = new System.Drawing.Point(139, 106);
            this.GatewayTextBox.Margin = new System.Windows.Forms.Padding(0, 3, 15, 3);
            this.GatewayTextBox.Name = "GatewayTextBox";
            this.GatewayTextBox.Size = new System.Drawing.Size(133, 20);
            this.GatewayTextBox.TabIndex = 28;
            this.GatewayTextBox.TextChanged += new System.EventHandler(this.IPTextBox_TextChanged);
            this.GatewayTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.IPTextBox_KeyPress);
            this.GatewayTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.IPTextBox_Validating);
            // 
            // RndisGroupBox
            // 
            this.RndisGroupBox.Controls.Add(this.RndisNetAddrPanel);
            this.RndisGroupBox.Controls.Add(this.label9);
            this.RndisGroupBox.Location = new System.Drawing.Point(3, 177);
            this.RndisGroupBox.Name = "RndisGroupBox";
            this.RndisGroupBox.Padding = new System.Windows.Forms.Padding(0, 9, 3, 3);
            this.RndisGroupBox.Size = new System.Drawing.Size(295, 49);
            this.RndisGroupBox.TabIndex = 3;
            this.RndisGroupBox.TabStop = false;
            this.RndisGroupBox.Text = "RNDIS";
            // 
            // RndisNetAddrPanel
            // 
            this.RndisNetAddrPanel.Controls.Add(this.label11);
            this.RndisNetAddrPanel.Controls.Add(this.label2);
            this.RndisNetAddrPanel.Controls.Add(this.RndisNetAddrSection3TextBox);
            this.RndisNetAddrPanel.Location = new System.Drawing.Point(143, 10);
            this.RndisNetAddrPanel.Margin = new System.Windows.Forms.Padding(0);
            this.RndisNetAddrPanel.Name = "RndisNetAddrPanel";
            this.RndisNetAddrPanel.Size = new System.Drawing.Size(133, 30);
            this.RndisNetAddrPanel.TabIndex = 30;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.Location = new System.Drawing.Point(99, 9);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(17, 15);
            this.label11.TabIndex = 30;
            this.label11.Text = ".0";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(3, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(55, 15);
            this.label2.TabIndex = 30;
            this.label2.Text = "192.168.";
            // 
            // RndisNetAddrSection3TextBox
            // 
            this.RndisNetAddrSection3TextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.RndisNetAddrSection3TextBox.Location = new System.Drawing.Point(61, 7);
            this.RndisNetAddrSection3TextBox.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.RndisNetAddrSection3TextBox.Name = "RndisNetAddrSection3TextBox";
            this.RndisNetAddrSection3TextBox.Size = new System.Drawing.Size(35, 20);
            this.RndisNetAddrSection3TextBox.TabIndex = 29;
            this.RndisNetAddrSection3TextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.RndisNetAddrSection3TextBox.TextChanged += new System.EventHandler(this.IPAddrSectionTextBox_TextChanged);
            this.RndisNetAddrSection3TextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.IPAddrSectionTextBox_KeyPress);
            this.RndisNetAddrSection3TextBox.Validating += new System.ComponentModel.CancelEventHandler(this.IPAddrSectionTextBox_Validating);
            // 
            // label9
            // 
            this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(10, 18);
            this.label9.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.label9.Name = "label9";
            this.label9.Padding = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.label9.Size = new System.Drawing.Size(91, 19);
            this.label9.TabIndex = 28;
            this.label9.Text = "Network Address";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PortPanel
            // 
            this.PortPanel.BackColor = System.Drawing.SystemColors.Control;
            this.PortPanel.Controls.Add(this.label7);
            this.PortPanel.Controls.Add(this.PortTextBox);
            this.PortPanel.Location = new System.Drawing.Point(3, 232);
            this.PortPanel.Name = "PortPanel";
            this.PortPanel.Size = new System.Drawing.Size(295, 37);
            this.PortPanel.TabIndex = 4;
            // 
            // label7
            // 
            this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(10, 8);
            this.label7.Name = "label7";
            this.label7.Padding = new System.Windows.Forms.Padding(3);
            this.label7.Size = new System.Drawing.Size(32, 19);
            this.label7.TabIndex = 30;
            this.label7.Text = "Port";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PortTextBox
            // 
            this.PortTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.PortTextBox.Enabled = false;
            this.PortTextBox.Location = new System.Drawing.Point(143, 7);
            this.PortTextBox.Margin = new System.Windows.Forms.Padding(3, 3, 15, 3);
            this.PortTextBox.Name = "PortTextBox";
            this.PortTextBox.ReadOnly = true;
            this.PortTextBox.Size = new System.Drawing.Size(131, 20);
            this.PortTextBox.TabIndex = 31;
            this.PortTextBox.TextChanged += new System.EventHandler(this.PortTextBox_TextChanged);
            this.PortTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PortTextBox_KeyPress);
            // 
            // ButtonPanel
            // 
            this.ButtonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonPanel.BackColor = System.Drawing.SystemColors.Control;
            this.ButtonPanel.Controls.Add(this.IForm_CancelButton);
            this.ButtonPanel.Controls.Add(this.OkButton);
            this.ButtonPanel.Location = new System.Drawing.Point(8, 554);
            this.ButtonPanel.Margin = new System.Windows.Forms.Padding(3, 6, 23, 3);
            this.ButtonPanel.Name = "ButtonPanel";
            this.ButtonPanel.Size = new System.Drawing.Size(310, 38);
            this.ButtonPanel.TabIndex = 17;
            // 
            // IForm_CancelButton
            // 
            this.IForm_CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.IForm_CancelButton.Location = new System.Drawing.Point(130, 7);
            this.IForm_CancelButton.Name = "IForm_CancelButton";
            this.IForm_CancelButton.Size = new System.Drawing.Size(85, 23);
            this.IForm_CancelButton.TabIndex = 15;
            this.IForm_CancelButton.Text = "Cancel";
            this.IForm_CancelButton.UseVisualStyleBackColor = true;
            this.IForm_CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // OkButton
            // 
            this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.OkButton.Location = new System.Drawing.Point(225, 7);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(85, 23);
            this.OkButton.TabIndex = 14;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // InterfaceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(349, 609);
            this.Controls.Add(this.flowLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "InterfaceForm";
            this.Text = "Reader Settings";
            this.Load += new System.EventHandler(this.InterfaceForm_Load);
            this.flowLayoutPanel.ResumeLayout(false);
            this.flowLayoutPanel.PerformLayout();
            this.Rs232GroupBox.ResumeLayout(false);
            this.Rs232GroupBox.PerformLayout();
            this.UsbGroupBox.ResumeLayout(false);
            this.UsbGroupBox.PerformLayout();
            this.WirelessGroupBox.ResumeLayout(false);
            this.WirelessGroupBox.PerformLayout();
            this.WifiClientPanel.ResumeLayout(false);
            this.WifiClientPanel.PerformLayout();
            this.NetworkGroupBox.ResumeLayout(false);
            this.NetworkGroupBox.PerformLayout();
            this.NetworkFlowLayoutPanel.ResumeLayout(false);
            this.NetworkFlowLayoutPanel.PerformLayout();
            this.EthernetGroupBox.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.RndisGroupBox.ResumeLayout(false);
            this.RndisGroupBox.PerformLayout();
            this.RndisNetAddrPanel.ResumeLayout(false);
            this.RndisNetAddrPanel.PerformLayout();
            this.PortPanel.ResumeLayout(false);
            this.PortPanel.PerformLayout();
            this.ButtonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel;
        private System.Windows.Forms.GroupBox UsbGroupBox;
        private System.Windows.Forms.ComboBox UsbInterfaceModeComboBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox NetworkGroupBox;
        private System.Windows.Forms.GroupBox Rs232GroupBox;
        private System.Windows.Forms.Panel ButtonPanel;
        private System.Windows.Forms.Button IForm_CancelButton;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox BaudRateComboBox;
        private System.Windows.Forms.ComboBox HidCcComboBox;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.FlowLayoutPanel NetworkFlowLayoutPanel;
        private System.Windows.Forms.GroupBox EthernetGroupBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.RadioButton DhcpRadioButton;
        private System.Windows.Forms.RadioButton StaticRadioButton;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox IPTextBox;
        private System.Windows.Forms.TextBox NetmaskTextBox;
        private System.Windows.Forms.TextBox GatewayTextBox;
        private System.Windows.Forms.GroupBox RndisGroupBox;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox RndisNetAddrSection3TextBox;
        private System.Windows.Forms.Panel PortPanel;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox PortTextBox;
        private System.Windows.Forms.Panel RndisNetAddrPanel;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox WirelessGroupBox;
        private System.Windows.Forms.ComboBox WirelessOpModeComboBox;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Button SelectSsidButton;
        private System.Windows.Forms.Label SsidLabel;
        private System.Windows.Forms.Panel WifiClientPanel;
        private System.Windows.Forms.TextBox WifiSsidTextBox;
        private System.Windows.Forms.ToolTip SelectSsidButtonToolTip;
    }
}
