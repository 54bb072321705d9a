using System;
using System.Windows.Forms;

namespace SMan
{
    public partial class MainForm : Form
    {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_clearLogfile = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_exit = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_device = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_getSMARTReadConfigurations = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_printSMARTReadConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_exportSMARTReadConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_importSMARTReadConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripMenuItem_interfaceSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_readerSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_AutoScan = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_getDeviceInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_restart = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_firmwareUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_reconnect = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_Options = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_preferANSITerminal = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_localEcho = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_preferWebPage = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_about = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.SL1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.SL_Interface = new System.Windows.Forms.ToolStripStatusLabel();
            this.SL_action = new System.Windows.Forms.ToolStripStatusLabel();
            this.contextMenuStripTextBox = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_Paste = new System.Windows.Forms.ToolStripMenuItem();
            this.bgWorker = new System.ComponentModel.BackgroundWorker();
            this.BtMenu = new System.Windows.Forms.Button();
            this.panelBT = new System.Windows.Forms.Panel();
            this.BtClearDisplay = new System.Windows.Forms.Button();
            this.BtDisconnect = new System.Windows.Forms.Button();
            this.BtDiscover = new System.Windows.Forms.Button();
            this.BtReconnect = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.importBlacklistToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearBlacklistToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.richTextBox1 = new SMan.PoorTextBox();
            this.webBrowser1 = new SMan.ExtWebBrowser();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.contextMenuStripTextBox.SuspendLayout();
            this.panelBT.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.Color.Gainsboro;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.ToolStripMenuItem_device,
            this.ToolStripMenuItem_Options,
            this.ToolStripMenuItem_about});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(791, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItem_clearLogfile,
            this.ToolStripMenuItem_exit});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(37, 20);
            this.toolStripMenuItem1.Text = "File";
            // 
            // ToolStripMenuItem_clearLogfile
            // 
            this.ToolStripMenuItem_clearLogfile.Name = "ToolStripMenuItem_clearLogfile";
            this.ToolStripMenuItem_clearLogfile.Size = new System.Drawing.Size(140, 22);
            this.ToolStripMenuItem_clearLogfile.Text = "Clear Logfile";
            this.ToolStripMenuItem_clearLogfile.Visible = false;
            this.ToolStripMenuItem_clearLogfile.Click += new System.EventHandler(this.ToolStripMenuItem_clearLogfile_Click);
            // 
            // ToolStripMenuItem_exit
            // 
            this.ToolStripMenuItem_exit.Name = "ToolStripMenuItem_exit";
            this.ToolStripMenuItem_exit.Size = new System.Drawing.Size(140, 22);
            this.ToolStripMenuItem_exit.Text = "Exit";
            this.ToolStripMenuItem_exit.Click += new System.EventHandler(this.ToolStripMenuItem_exit_Click);
            // 
            // ToolStripMenuItem_device
            // 
            this.ToolStripMenuItem_device.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItem_getSMARTReadConfigurations,
            this.ToolStripMenuItem_printSMARTReadConfiguration,
            this.ToolStripMenuItem_exportSMARTReadConfiguration,
            this.ToolStripMenuItem_importSMARTReadConfiguration,
            this.toolStripSeparator2,
            this.ToolStripMenuItem_interfaceSettings,
            this.ToolStripMenuItem_readerSettings,
            this.ToolStripMenuItem_AutoScan,
            this.ToolStripMenuItem_getDeviceInfo,
            this.ToolStripMenuItem_restart,
            this.ToolStripMenuItem_firmwareUpdate,
            this.ToolStripMenuItem_reconnect,
            this.toolStripSeparator1,
            this.importBlacklistToolStripMenuItem,
            this.clearBlacklistToolStripMenuItem});
            this.ToolStripMenuItem_device.Name = "ToolStripMenuItem_device";
            this.ToolStripMenuItem_device.Size = new System.Drawing.Size(54, 20);
            this.ToolStripMenuItem_device.Text = "Device";
            // 
            // ToolStripMenuItem_getSMARTReadConfigurations
            // 
            this.ToolStripMenuItem_getSMARTReadConfigurations.Name = "ToolStripMenuItem_getSMARTReadConfigurations";
            this.ToolStripMenuItem_getSMARTReadConfigurations.Size = new System.Drawing.Size(256, 22);
            this.ToolStripMenuItem_getSMARTReadConfigurations.Text = "Get SMART Read Configurations";
            this.ToolStripMenuItem_getSMARTReadConfigurations.Click += new System.EventHandler(this.ToolStripMenuItem_getSMARTReadConfigurations_Click);
            // 
            // ToolStripMenuItem_printSMARTReadConfiguration
            // 
            this.ToolStripMenuItem_printSMARTReadConfiguration.Name = "ToolStripMenuItem_printSMARTReadConfiguration";
            this.ToolStripMenuItem_printSMARTReadConfiguration.Size = new System.Drawing.Size(256, 22);
            this.ToolStripMenuItem_printSMARTReadConfiguration.Text = "Print SMART Read Configuration";
            this.ToolStripMenuItem_printSMARTReadConfiguration.ToolTipText = "Export SmartRead configuration to textfile for documentation purposes";
            this.ToolStripMenuItem_printSMARTReadConfiguration.Click += new System.EventHandler(this.ToolStripMenuItem_printSMARTReadConfiguration_Click);
            // 
            // ToolStripMenuItem_exportSMARTReadConfiguration
            // 
            this.ToolStripMenuItem_exportSMARTReadConfiguration.Name = "ToolStripMenuItem_exportSMARTReadConfiguration";
            this.ToolStripMenuItem_exportSMARTReadConfiguration.Size = new System.Drawing.Size(256, 22);
            this.ToolStripMenuItem_exportSMARTReadConfiguration.Text = "Export SMART Read Configuration";
            this.ToolStripMenuItem_exportSMARTReadConfiguration.Click += new System.EventHandler(this.ToolStripMenuItem_exportSMARTReadConfiguration_Click);
            // 
            // ToolStripMenuItem_importSMARTReadConfiguration
            // 
            this.ToolStripMenuItem_importSMARTReadConfiguration.Name = "ToolStripMenuItem_importSMARTReadConfiguration";
            this.ToolStripMenuItem_importSMARTReadConfiguration.Size = new System.Drawing.Size(256, 22);
            this.ToolStripMenuItem_importSMARTReadConfiguration.Text = "Import SMART Read Configuration";
            this.ToolStripMenuItem_importSMARTReadConfiguration.ToolTipText = "requires restart";
            this.ToolStripMenuItem_importSMARTReadConfiguration.Click += new System.EventHandler(this.ToolStripMenuItem_importSMARTReadConfiguration_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(253, 6);
            // 
            // ToolStripMenuItem_interfaceSettings
            // 
            this.ToolStripMenuItem_interfaceSettings.Name = "ToolStripMenuItem_interfaceSettings";
            this.ToolStripMenuItem_interfaceSettings.Size = new System.Drawing.Size(256, 22);
            this.ToolStripMenuItem_interfaceSettings.Text = "Interface Settings";
            this.ToolStripMenuItem_interfaceSettings.ToolTipText = "requires restart";
            this.ToolStripMenuItem_interfaceSettings.Click += new System.EventHandler(this.ToolStripMenuItem_interfaceSettings_Click);
            // 
            // ToolStripMenuItem_readerSettings
            // 
            this.ToolStripMenuItem_readerSettings.Name = "ToolStripMenuItem_readerSettings";
            this.ToolStripMenuItem_readerSettings.Size = new System.Drawing.Size(256, 22);
            this.ToolStripMenuItem_readerSettings.Text = "Reader Settings";
            this.ToolStripMenuItem_readerSettings.Visible = false;
            this.ToolStripMenuItem_readerSettings.Click += new System.EventHandler(this.ToolStripMenuItem_ReaderSettings_Click);
            // 
            // ToolStripMenuItem_AutoScan
            // 
            this.ToolStripMenuItem_AutoScan.Name = "ToolStripMenuItem_AutoScan";
            this.ToolStripMenuItem_AutoScan.Size = new System.Drawing.Size(256, 22);
            this.ToolStripMenuItem_AutoScan.Text = "AutoScan Settings";
            this.ToolStripMenuItem_AutoScan.Click += new System.EventHandler(this.ToolStripMenuItem_AutoScan_Click);
            // 
            // ToolStripMenuItem_getDeviceInfo
            // 
            this.ToolStripMenuItem_getDeviceInfo.Name = "ToolStripMenuItem_getDeviceInfo";
            this.ToolStripMenuItem_getDeviceInfo.Size = new System.Drawing.Size(256, 22);
            this.ToolStripMenuItem_getDeviceInfo.Text = "Info";
            this.ToolStripMenuItem_getDeviceInfo.Click += new System.EventHandler(this.ToolStripMenuItem_getDeviceInfo_Click);
            // 
            // ToolStripMenuItem_restart
            // 
            this.ToolStripMenuItem_restart.Name = "ToolStripMenuItem_restart";
            this.ToolStripMenuItem_restart.Size = new System.Drawing.Size(256, 22);
            this.ToolStripMenuItem_restart.Text = "Restart";
            this.ToolStripMenuItem_restart.Click += new System.EventHandler(this.ToolStripMenuItem_restart_Click);
            // 
            // ToolStripMenuItem_firmwareUpdate
            // 
            this.ToolStripMenuItem_firmwareUpdate.Name = "ToolStripMenuItem_firmwareUpdate";
            this.ToolStripMenuItem_firmwareUpdate.Size = new System.Drawing.Size(256, 22);
            this.ToolStripMenuItem_firmwareUpdate.Text = "Firmware Update";
            this.ToolStripMenuItem_firmwareUpdate.Click += new System.EventHandler(this.ToolStripMenuItem_firmwareUpdate_Click);
            // 
            // ToolStripMenuItem_reconnect
            // 
            this.ToolStripMenuItem_reconnect.Name = "ToolStripMenuItem_reconnect";
            this.ToolStripMenuItem_reconnect.Size = new System.Drawing.Size(256, 22);
            this.ToolStripMenuItem_reconnect.Text = "Reconnect";
            this.ToolStripMenuItem_reconnect.Click += new System.EventHandler(this.ToolStripMenuItem_reconnect_Click);
            // 
            // ToolStripMenuItem_Options
            // 
            this.ToolStripMenuItem_Options.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItem_preferANSITerminal,
            this.ToolStripMenuItem_localEcho,
            this.ToolStripMenuItem_preferWebPage});
            this.ToolStripMenuItem_Options.Name = "ToolStripMenuItem_Options";
            this.ToolStripMenuItem_Options.Size = new System.Drawing.Size(61, 20);
            this.ToolStripMenuItem_Options.Text = "Options";
            // 
            // ToolStripMenuItem_preferANSITerminal
            // 
            this.ToolStripMenuItem_preferANSITerminal.Checked = true;
            this.ToolStripMenuItem_preferANSITerminal.CheckOnClick = true;
            this.ToolStripMenuItem_preferANSITerminal.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ToolStripMenuItem_preferANSITerminal.Name = "ToolStripMenuItem_preferANSITerminal";
            this.ToolStripMenuItem_preferANSITerminal.Size = new System.Drawing.Size(182, 22);
            this.ToolStripMenuItem_preferANSITerminal.Text = "Prefer ANSI Terminal";
            this.ToolStripMenuItem_preferANSITerminal.CheckedChanged += new System.EventHandler(this.ToolStripMenuItem_preferANSITerminal_CheckedChanged);
            // 
            // ToolStripMenuItem_localEcho
            // 
            this.ToolStripMenuItem_localEcho.CheckOnClick = true;
            this.ToolStripMenuItem_localEcho.Name = "ToolStripMenuItem_localEcho";
            this.ToolStripMenuItem_localEcho.Size = new System.Drawing.Size(182, 22);
            this.ToolStripMenuItem_localEcho.Text = "Local Echo";
            // 
            // ToolStripMenuItem_preferWebPage
            // 
            this.ToolStripMenuItem_preferWebPage.Name = "ToolStripMenuItem_preferWebPage";
            this.ToolStripMenuItem_preferWebPage.Size = new System.Drawing.Size(182, 22);
            this.ToolStripMenuItem_preferWebPage.Text = "Prefer Web Page";
            this.ToolStripMenuItem_preferWebPage.Click += new System.EventHandler(this.ToolStripMenuItem_preferWebPage_Click);
            // 
            // ToolStripMenuItem_about
            // 
            this.ToolStripMenuItem_about.Name = "ToolStripMenuItem_about";
            this.ToolStripMenuItem_about.Size = new System.Drawing.Size(52, 20);
            this.ToolStripMenuItem_about.Text = "About";
            this.ToolStripMenuItem_about.Click += new System.EventHandler(this.ToolStripMenuItem_about_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.BackColor = System.Drawing.Color.Transparent;
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SL1,
            this.SL_Interface,
            this.SL_action});
            this.statusStrip1.Location = new System.Drawing.Point(2, 2);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(405, 27);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // SL1
            // 
            this.SL1.AutoSize = false;
            this.SL1.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.SL1.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.SL1.Name = "SL1";
            this.SL1.Size = new System.Drawing.Size(300, 22);
            this.SL1.Text = "not Connected";
            // 
            // SL_Interface
            // 
            this.SL_Interface.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.SL_Interface.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.SL_Interface.Name = "SL_Interface";
            this.SL_Interface.Size = new System.Drawing.Size(31, 22);
            this.SL_Interface.Text = "----";
            // 
            // SL_action
            // 
            this.SL_action.Name = "SL_action";
            this.SL_action.Size = new System.Drawing.Size(22, 22);
            this.SL_action.Text = "---";
            // 
            // contextMenuStripTextBox
            // 
            this.contextMenuStripTextBox.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Paste});
            this.contextMenuStripTextBox.Name = "contextMenuStripTextBox";
            this.contextMenuStripTextBox.Size = new System.Drawing.Size(103, 26);
            // 
            // toolStripMenuItem_Paste
            // 
            this.toolStripMenuItem_Paste.Name = "toolStripMenuItem_Paste";
            this.toolStripMenuItem_Paste.Size = new System.Drawing.Size(102, 22);
            this.toolStripMenuItem_Paste.Text = "Paste";
            this.toolStripMenuItem_Paste.Click += new System.EventHandler(this.ToolStripMenuItem_Paste_Click);
            // 
            // bgWorker
            // 
            this.bgWorker.WorkerSupportsCancellation = true;
            this.bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BgWorker_DoWork);
            // 
            // BtMenu
            // 
            this.BtMenu.BackColor = System.Drawing.Color.Bisque;
            this.BtMenu.Dock = System.Windows.Forms.DockStyle.Right;
            this.BtMenu.Location = new System.Drawing.Point(707, 2);
            this.BtMenu.Name = "BtMenu";
            this.BtMenu.Size = new System.Drawing.Size(82, 27);
            this.BtMenu.TabIndex = 3;
            this.BtMenu.Text = "Enter Menu";
            this.toolTip1.SetToolTip(this.BtMenu, "Enter SMART Read Menu \\n\\rsend CTRL-X");
            this.BtMenu.UseVisualStyleBackColor = false;
            this.BtMenu.Click += new System.EventHandler(this.BtMenu_Click);
            // 
            // panelBT
            // 
            this.panelBT.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.panelBT.Controls.Add(this.statusStrip1);
            this.panelBT.Controls.Add(this.BtClearDisplay);
            this.panelBT.Controls.Add(this.BtDisconnect);
            this.panelBT.Controls.Add(this.BtDiscover);
            this.panelBT.Controls.Add(this.BtReconnect);
            this.panelBT.Controls.Add(this.BtMenu);
            this.panelBT.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBT.Location = new System.Drawing.Point(0, 522);
            this.panelBT.Name = "panelBT";
            this.panelBT.Padding = new System.Windows.Forms.Padding(2);
            this.panelBT.Size = new System.Drawing.Size(791, 31);
            this.panelBT.TabIndex = 4;
            // 
            // BtClearDisplay
            // 
            this.BtClearDisplay.Dock = System.Windows.Forms.DockStyle.Right;
            this.BtClearDisplay.Location = new System.Drawing.Point(407, 2);
            this.BtClearDisplay.Name = "BtClearDisplay";
            this.BtClearDisplay.Size = new System.Drawing.Size(75, 27);
            this.BtClearDisplay.TabIndex = 5;
            this.BtClearDisplay.Text = "Clear";
            this.toolTip1.SetToolTip(this.BtClearDisplay, "Clear screen");
            this.BtClearDisplay.UseVisualStyleBackColor = true;
            this.BtClearDisplay.Click += new System.EventHandler(this.BtClearDisplay_Click);
            // 
            // BtDisconnect
            // 
            this.BtDisconnect.Dock = System.Windows.Forms.DockStyle.Right;
            this.BtDisconnect.Location = new System.Drawing.Point(482, 2);
            this.BtDisconnect.Name = "BtDisconnect";
            this.BtDisconnect.Size = new System.Drawing.Size(75, 27);
            this.BtDisconnect.TabIndex = 6;
            this.BtDisconnect.Text = "Disconnect";
            this.BtDisconnect.UseVisualStyleBackColor = true;
            this.BtDisconnect.Click += new System.EventHandler(this.BtDisconnect_Click);
            // 
            // BtDiscover
            // 
            this.BtDiscover.Dock = System.Windows.Forms.DockStyle.Right;
            this.BtDiscover.Location = new System.Drawing.Point(557, 2);
            this.BtDiscover.Name = "BtDiscover";
            this.BtDiscover.Size = new System.Drawing.Size(75, 27);
            this.BtDiscover.TabIndex = 7;
            this.BtDiscover.Text = "Discover";
            this.BtDiscover.UseVisualStyleBackColor = true;
            this.BtDiscover.Click += new System.EventHandler(this.BtDiscover_Click);
            // 
            // BtReconnect
            // 
            this.BtReconnect.Dock = System.Windows.Forms.DockStyle.Right;
            this.BtReconnect.Location = new System.Drawing.Point(632, 2);
            this.BtReconnect.Name = "BtReconnect";
            this.BtReconnect.Size = new System.Drawing.Size(75, 27);
            this.BtReconnect.TabIndex = 4;
            this.BtReconnect.Text = "Reconnect";
            this.BtReconnect.UseVisualStyleBackColor = true;
            this.BtReconnect.Click += new System.EventHandler(this.BtReconnect_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.Timer1_Tick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(253, 6);
            this.toolStripSeparator1.Visible = false;
            // 
            // importBlacklistToolStripMenuItem
            // 
            this.importBlacklistToolStripMenuItem.Name = "importBlacklistToolStripMenuItem";
            this.importBlacklistToolStripMenuItem.Size = new System.Drawing.Size(256, 22);
            this.importBlacklistToolStripMenuItem.Text = "Import UHF EPC Blacklist";
            this.importBlacklistToolStripMenuItem.Visible = false;
            this.importBlacklistToolStripMenuItem.Click += new System.EventHandler(this.importBlacklistToolStripMenuItem_Click);
            // 
            // clearBlacklistToolStripMenuItem
            // 
            this.clearBlacklistToolStripMenuItem.Name = "clearBlacklistToolStripMenuItem";
            this.clearBlacklistToolStripMenuItem.Size = new System.Drawing.Size(256, 22);
            this.clearBlacklistToolStripMenuItem.Text = "Clear UHF EPC Blacklist";
            this.clearBlacklistToolStripMenuItem.Visible = false;
            this.clearBlacklistToolStripMenuItem.Click += new System.EventHandler(this.clearBlacklistToolStripMenuItem_Click);
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.richTextBox1.ContextMenuStrip = this.contextMenuStripTextBox;
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox1.Font = new System.Drawing.Font("Liberation Mono", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBox1.HideSelection = false;
            this.richTextBox1.Location = new System.Drawing.Point(0, 24);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(791, 498);
            this.richTextBox1.TabIndex = 2;
            this.richTextBox1.Text = "";
            this.richTextBox1.WordWrap = false;
            this.richTextBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RichTextBox1_KeyPress);
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 24);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(791, 498);
            this.webBrowser1.TabIndex = 5;
            this.webBrowser1.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.WebBrowser1_Navigating);
            this.webBrowser1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.WebBrowser1_PreviewKeyDown);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ClientSize = new System.Drawing.Size(791, 553);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.webBrowser1);
            this.Controls.Add(this.panelBT);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SMan";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.contextMenuStripTextBox.ResumeLayout(false);
            this.panelBT.ResumeLayout(false);
            this.panelBT.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private MenuStrip menuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private StatusStrip statusStrip1;
        private ToolStripMenuItem ToolStripMenuItem_exit;
        private PoorTextBox richTextBox1;
        private System.ComponentModel.BackgroundWorker bgWorker;
        private System.Windows.Forms.Button BtMenu;
        private Panel panelBT;
        private Button BtReconnect;
        private Button BtClearDisplay;
        private ToolStripStatusLabel SL1;
        private ToolTip toolTip1;
        private ToolStripStatusLabel SL_Interface;
        private Button BtDisconnect;
        private ToolStripMenuItem ToolStripMenuItem_about;
        private ToolStripMenuItem ToolStripMenuItem_device;
        private ToolStripMenuItem ToolStripMenuItem_getSMARTReadConfigurations;
        private ToolStripMenuItem ToolStripMenuItem_exportSMARTReadConfiguration;
        private ToolStripStatusLabel SL_action;
        private ToolStripMenuItem ToolStripMenuItem_importSMARTReadConfiguration;
        private Timer timer1;
        private ContextMenuStrip contextMenuStripTextBox;
        private ToolStripMenuItem toolStripMenuItem_Paste;
        private ToolStripMenuItem ToolStripMenuItem_interfaceSettings;
        private ToolStripMenuItem ToolStripMenuItem_getDeviceInfo;
        private ToolStripMenuItem ToolStripMenuItem_restart;
        private ExtWebBrowser webBrowser1;
        private ToolStripMenuItem ToolStripMenuItem_Options;
        private ToolStripMenuItem ToolStripMenuItem_preferANSITerminal;
        private ToolStripMenuItem ToolStripMenuItem_localEcho;
        private ToolStripMenuItem ToolStripMenuItem_clearLogfile;
        private Button BtDiscover;
        private ToolStripMenuItem ToolStripMenuItem_printSMARTReadConfiguration;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem ToolStripMenuItem_AutoScan;
        private ToolStripMenuItem ToolStripMenuItem_readerSettings;
        private ToolStripMenuItem ToolStripMenuItem_preferWebPage;
        private ToolStripMenuItem ToolStripMenuItem_firmwareUpdate;
        private ToolStripMenuItem ToolStripMenuItem_reconnect;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem importBlacklistToolStripMenuItem;
        private ToolStripMenuItem clearBlacklistToolStripMenuItem;
    }
}
