/*
 * Runs the main window of a terminal program that talks to one connected reader at a time over
 * USB, serial or TCP/IP. It shows the reader's output either as ANSI-coloured text in a rich text
 * box or as an HTML menu page built in an embedded browser. SelectReader or
 * Restart_and_reconnectReader obtain a Reader; ConnectionInit then picks the view and starts
 * bgWorker. The worker polls the reader, splits the text into lines and escape sequences, and
 * hands them to the visible view. Most device-menu handlers share one pattern: stop the worker,
 * suspend SmartRead, run their dialog or request, then resume or reconnect. ConnectionClose is the
 * single teardown path.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Quabera;
using FenveLix;
using FenveLix.FlasherWpf;

namespace SMan
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// The current connection, or null. ConnectionClose sets it to null;
        /// Restart_and_reconnectReader, the interface dialog and the firmware flasher may replace
        /// it with a new instance.
        /// </summary>
        public Reader reader = null;
        /// <summary>
        /// True only with a Reader object whose link is open. Every send and every SmartRead call
        /// in this class is guarded by it, so a dropped link turns those calls into no-ops.
        /// </summary>
        private bool HaveConnectedReader => reader != null && reader.IsConnected;
        private GlobalSettings globalsettings = new GlobalSettings();
        /// <summary>
        /// Passed by ref into the connector dialog, which fills it in. SelectReader resets it to
        /// Unknown before each call.
        /// </summary>
        private ConnectionType connectiontype;
        /// <summary>
        /// The device chosen in the connector or interface dialog. Restart_and_reconnectReader uses
        /// its Type and Port to look for the same device again after a restart.
        /// </summary>
        private Device selectedDevice = null;
        /// <summary>
        /// Holds received text that has not been shown yet. The worker appends each read to it and
        /// cuts lines, escape sequences or idle remainders off its front. ConnectionInit and
        /// ConnectionClose empty it.
        /// </summary>
        private string rxbuffer = "";
        /// <summary>
        /// Stops the Enter Menu button from blinking in Timer1_Tick once it has been pressed.
        /// Nothing in this class sets it back to false.
        /// </summary>
        private bool btMenuPressed = false;
        /// <summary>
        /// Set by the worker just before it leaves its loop, and also just before the reset path
        /// calls ConnectionClose from the worker thread. StopBackgroundWorker uses it to stop
        /// waiting early.
        /// </summary>
        private bool bgWorkerWillTerminate = false;
        /// <summary>
        /// Device information read in ConnectionInit, or null if it could not be read. Its Name
        /// selects the menu layout, the local echo default and the AutoScan option.
        /// </summary>
        private DeviceInfo deviceInfo = null;
        /// <summary>
        /// Current foreground colour for terminal text. HandleESCseq changes it from SGR codes, and
        /// AppendLine gets it by ref, so it carries over from line to line until a new code
        /// arrives.
        /// </summary>
        private Color txtcolor = Color.Black;
        private Color bkcolor = Color.WhiteSmoke;
        /// <summary>
        /// Static log writer, taken from the first connected reader's logwriter and then kept. It
        /// is null before the first connection, which is why every write is guarded.
        /// </summary>
        private static LogWriter _log = null;
        private FontStyle txtfontstyle = FontStyle.Regular;
        /// <summary>
        /// Set when the received text shows the "[Q] Exit &amp; Save" entry. While it is set,
        /// pressing X or Q in the web view closes the connection. A clear screen, the Clear button
        /// and ConnectionInit reset it.
        /// </summary>
        private bool menuExitSaveCancel = false;
        /// <summary>
        /// When true, no STX/ETX requests are sent: the reader is used as a plain terminal. The
        /// Device menu items are disabled and ConnectionClose skips the restart request.
        /// </summary>
        private bool NoStxEtxCommandsAllowed = false;
        /// <summary>
        /// True when the connector dialog returned Yes, or the device is serial. It forces the rich
        /// text view in ConnectionInit and blocks the website redirect in SelectReader.
        /// </summary>
        private bool TerminalMode = false;
        /// <summary>
        /// When true, ConnectionClose skips the Suspend and restart request and just closes the
        /// port. It is used when the link is already gone or the application is exiting, and
        /// ConnectionInit clears it.
        /// </summary>
        private bool connectioncloseforced = false;

        /// <summary>
        /// Together with webBrowser1LastKeyValue, decides in WebBrowser1_PreviewKeyDown whether a
        /// key event is sent or skipped as a repeat of the last one.
        /// </summary>
        private bool webBrowser1Keyhandled = false;
        private int webBrowser1LastKeyValue = 0;
        public MainForm()
        {
            InitializeComponent();
            // Lets the text box call back into HandleESCseq, so escape sequences it meets are
            // handled with this form's colour and style state.
            richTextBox1.handleESCseq = new PoorTextBox.handleESCseqPointer(HandleESCseq);
            InstalledFontCollection fonts = new InstalledFontCollection();
            bool foundfont = false;
            foreach (FontFamily family in fonts.Families)
            {
                if(family.Name == richTextBox1.Font.Name)
                {
                    foundfont = true;
                    break;
                }
            }
            // The designer font may not be installed. Without this fallback the box would use a
            // substitute font that might not be fixed-width, and menu columns would not line up.
            if(foundfont == false)
            {
                richTextBox1.Font = new Font("Courier New", 9.75f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            }
        }

        /// <summary>
        /// Order matters. Global settings must be loaded before SelectReader passes them by ref to
        /// the connector. Settings_load must run first so the Prefer Web Page check is restored
        /// before SelectReader reads it.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            globalsettings = util.loadGlobalSettings(InitStrategy.AssumeSelected, true);
            Settings_load();
            SelectReader();
        }
        /// <summary>
        /// Shows the connector dialog and, on success, either redirects to the reader's website or
        /// calls ConnectionInit. wantSplash is false when called again after a failed reconnect or
        /// dialog.
        /// </summary>
        private void SelectReader(bool wantSplash = true)
        {
            connectiontype = ConnectionType.Unknown;
            StxEtxError StxEtxErr = StxEtxError.None;
            DialogResult dr = System.Windows.Forms.DialogResult.None;
            // The connector fills connectiontype, globalsettings, selectedDevice, the STX/ETX
            // error and the dialog result. A null reader means nothing was connected, and Abort
            // means the user asked to quit.
            reader = UiUtil.DisplayConnector(ref connectiontype,
                                                ref globalsettings, ref selectedDevice,
                                                ref StxEtxErr, ref dr,
                                                wantSplash, true, true, true,
                                                new InitStrategy[]{ InitStrategy.AssumeSelected, InitStrategy.DetectCurrent});
            // Lets the form finish painting after the modal connector closes, before a socket
            // probe or the first device requests can block the UI thread.
            Application.DoEvents();
            if (reader != null)
            {
                // DeviceNotReady means the port opened but the reader did not answer STX/ETX
                // requests. The session then continues as a plain terminal.
                if (StxEtxErr == StxEtxError.DeviceNotReady)
                {
                    NoStxEtxCommandsAllowed = true;
                }
                if (dr == DialogResult.Yes) TerminalMode = true;
                else TerminalMode = false;
                // A TCP/IP reader outside terminal mode is probed on port 80. If a web server
                // answers, configuration can be done in a browser instead of here.
                if ((reader.ConnectionType == ConnectionType.TcpIp) && (!TerminalMode))
                {
                    IPEndPoint ipep = new IPEndPoint(reader.Device.Address, 80);
                    Socket socket = new Socket(ipep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                    IAsyncResult result = socket.BeginConnect(reader.Device.Address, 80, null, null);

                    // WaitOne(1000, true) bounds the probe to one second so that a silent address
                    // does not hang the start; it also ends on a refused connect, so Connected decides.
                    bool success = result.AsyncWaitHandle.WaitOne(1000, true) && socket.Connected;

                    // The probe socket is only used to test reachability. It is closed in both
                    // branches before the reader itself is used.
                    if (success)
                    {
                        socket.Close();
                        Application.DoEvents();
                        Thread.Sleep(200);
                        DialogResult mb = DialogResult.Yes;
                        // With Prefer Web Page checked, the question is skipped and mb stays Yes,
                        // so the browser opens at once.
                        if (!ToolStripMenuItem_preferWebPage.Checked)
                        {
                            mb = MessageBox.Show(
                                "It seems that the reader can be configured via website. Do you want to leave SMAN and open the configuration site in a browser window ?",
                                "", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        }

                        if (mb == DialogResult.Yes)
                        {
                            string uri = "http://" + reader.Device.Address?.ToString();
                            try
                            {
                                // Set before Application.Exit. The FormClosing handler then calls
                                // ConnectionClose(true), and this flag makes it only close the
                                // port without sending the restart request.
                                connectioncloseforced = true;
                                try
                                {
                                    // Two browsers are tried by executable name. Each failure
                                    // raises Win32Exception and falls through to the next attempt.
                                    Process.Start("chrome", uri);
                                    Application.Exit();
                                    return;
                                }
                                catch (System.ComponentModel.Win32Exception exp1)
                                {
                                    System.Diagnostics.Debug.Print("Error Open Chrome: " + exp1.Message.ToString());
                                }

                                try
                                {
                                    Process.Start("firefox", uri);
                                    Application.Exit();
                                    return;
                                }
                                catch (System.ComponentModel.Win32Exception exp2)
                                {
                                    System.Diagnostics.Debug.Print("Error Open Firefox: " + exp2.Message.ToString());
                                }

                                try
                                {
                                    // Last resort: start the URL itself so the shell opens the
                                    // default browser. The application exits whether this succeeds
                                    // or not.
                                    Process.Start(uri);
                                    Application.Exit();
                                    return;
                                }
                                catch (System.ComponentModel.Win32Exception exp3)
                                {
                                    System.Diagnostics.Debug.Print("Error open standard webbrowser: " + exp3.Message.ToString());
                                    Application.Exit();
                                    return;
                                }
                            }
                            catch (Exception exp)
                            {
                                System.Diagnostics.Debug.Print("Error Open Webbrowser: " + exp.Message.ToString());
                                Application.Exit();
                                return;
                            }
                        }
                    }
                    else socket.Close();
                }
                // Reached for every non-TCP reader, for terminal mode, when port 80 does not
                // answer, or when the user answered No.
                ConnectionInit();
            }
            else
            {
                // Abort from the connector means quit. Any other result with no reader leaves the
                // window open with the device controls disabled, so Reconnect or Discover can be
                // tried.
                if (dr == DialogResult.Abort)
                    Application.Exit();

                EnableMenuItemsRequiringConnectedReader(HaveConnectedReader);
                BtDisconnect.Enabled = false;
                BtMenu.Enabled = false;
            }
        }

        /// <summary>
        /// Restores window position, size and the two view options from user settings. A saved
        /// location of (0,0) is treated as never saved and centres the window. A width of 0 keeps
        /// the designer size.
        /// </summary>
        private void Settings_load()
        {
            try
            {
                StartPosition = FormStartPosition.Manual;
                //default location before loading settings
                if (Properties.Settings.Default.FormLocation.X == 0 && Properties.Settings.Default.FormLocation.Y == 0)
                {
                    StartPosition = FormStartPosition.CenterScreen;
                }
                else
                {
                    StartPosition = FormStartPosition.Manual;
                    Location = Properties.Settings.Default.FormLocation;
                }

                if(Properties.Settings.Default.FormSize.Width != 0) Size = Properties.Settings.Default.FormSize;
                // Setting Checked here raises the CheckedChanged handler. It has no effect at this
                // point because no reader exists yet.
                if (Properties.Settings.Default.preferANSITerminalToolStripMenuItemChecked) ToolStripMenuItem_preferANSITerminal.Checked = true; else ToolStripMenuItem_preferANSITerminal.Checked = false;
                if (Properties.Settings.Default.PreferWebsite) ToolStripMenuItem_preferWebPage.Checked = true; else ToolStripMenuItem_preferWebPage.Checked = false;
            }
            catch (System.NullReferenceException exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// When the window is maximised or minimised, RestoreBounds holds the normal bounds. Saving
        /// those keeps the next start from opening at the maximised size or at a minimised
        /// position.
        /// </summary>
        private void Settings_save()
        {
            if(WindowState == FormWindowState.Normal)
            {
                Properties.Settings.Default.FormLocation = Location;
                Properties.Settings.Default.FormSize = Size;
            }
            else
            {
                Properties.Settings.Default.FormLocation = RestoreBounds.Location;
                Properties.Settings.Default.FormSize = RestoreBounds.Size;
            }

            Properties.Settings.Default.preferANSITerminalToolStripMenuItemChecked = ToolStripMenuItem_preferANSITerminal.Checked;
            Properties.Settings.Default.PreferWebsite = ToolStripMenuItem_preferWebPage.Checked;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Leaves the Device menu itself enabled but disables its reader commands and hides Reader
        /// Settings and AutoScan. This is the state used for no reader and for terminal-only
        /// readers.
        /// </summary>
        private void ToolStripMenuItemsDeviceDisable()
        {
            ToolStripMenuItem_device.Enabled = true;
            ToolStripMenuItem_getSMARTReadConfigurations.Enabled = false;
            ToolStripMenuItem_printSMARTReadConfiguration.Enabled = false;
            ToolStripMenuItem_exportSMARTReadConfiguration.Enabled = false;
            ToolStripMenuItem_importSMARTReadConfiguration.Enabled = false;
            ToolStripMenuItem_interfaceSettings.Enabled = false;
            ToolStripMenuItem_readerSettings.Visible = false;
            ToolStripMenuItem_AutoScan.Visible = false;
            ToolStripMenuItem_getDeviceInfo.Enabled = false;
            ToolStripMenuItem_restart.Enabled = false;
            ToolStripMenuItem_firmwareUpdate.Enabled = false;
        }
        /// <summary>
        /// Sets the device menu and buttons for the current reader. With enable true, reader must
        /// be non-null, since its Supports data is read. The checks below run in order, so a later
        /// device-name check overrides an earlier setting of the same item.
        /// </summary>
        private void EnableMenuItemsRequiringConnectedReader(bool enable)
        {
            if(enable)
            {
                if (NoStxEtxCommandsAllowed)
                {
                    // This method is also reached from ConnectionClose on the worker thread,
                    // through the reset path in BgWorker_DoWork. Menu changes are therefore
                    // marshalled to the UI thread when needed.
                    if (menuStrip1.InvokeRequired)
                    {
                        menuStrip1.Invoke((MethodInvoker)(() =>
                        {
                            ToolStripMenuItemsDeviceDisable();
                        }));
                    }
                    else
                    {
                        ToolStripMenuItemsDeviceDisable();
                    }
                }
                else
                {
                    ToolStripMenuItem_device.Enabled = true;
                    ToolStripMenuItem_getDeviceInfo.Enabled = true;
                    ToolStripMenuItem_restart.Enabled = true;
                    ToolStripMenuItem_firmwareUpdate.Enabled = true;
                    
                    // Each item is enabled only if the reader's Supports data lists the matching
                    // feature or function number.
                    ToolStripMenuItem_getSMARTReadConfigurations.Enabled = reader.Supports.SmartRead;
                    ToolStripMenuItem_printSMARTReadConfiguration.Enabled = reader.Supports.SmartRead;
                    ToolStripMenuItem_exportSMARTReadConfiguration.Enabled = reader.Supports.Function(Supports.Fn_GetConfigB) || reader.Supports.Function(4242);
                    ToolStripMenuItem_importSMARTReadConfiguration.Enabled = reader.Supports.Function(4201) || reader.Supports.Function(4244);
                    ToolStripMenuItem_interfaceSettings.Enabled = true;          //will be disabled later on if device does not match
                    if (reader.Supports.SmartRead) BtMenu.Enabled = true;
                    else BtMenuDisable();

                    if(!reader.Supports.GetSupInterfaces)
                    {
                        ToolStripMenuItem_interfaceSettings.Enabled = false;
                        ToolStripMenuItem_interfaceSettings.ToolTipText = "Not supported by firmware. Please ask for new firmware\r\n or try SMART READ->Interface";
                    }

                    // Without device info, or for the first listed device name, the Enter Menu
                    // button stays usable and Interface Settings is switched off, even if the
                    // firmware checks above enabled it.
                    if ((deviceInfo == null)||(deviceInfo.Name == "STK1300"))
                    {
                        BtMenu.Enabled = true;
                        ToolStripMenuItem_interfaceSettings.Enabled = false;
                    }

                    // For this device name, a separate Reader Settings dialog replaces the
                    // SmartRead menu button.
                    if ((deviceInfo != null) && (deviceInfo.Name == "SHT9000"))
                    {
                        ToolStripMenuItem_readerSettings.Visible = true;
                        BtMenuDisable();
                    }

                    ToolStripMenuItem_AutoScan.Visible = SupportsAutoScan();

                    //balcklist extensions
                    if (reader.Supports.Function(37121))
                    {
                        toolStripSeparator1.Visible = true;
                        importBlacklistToolStripMenuItem.Visible = true;
                        clearBlacklistToolStripMenuItem.Visible = true;
                    }
                }
            }
            else
            {
                // The button helpers marshal themselves, so this path is safe to enter from the
                // worker thread.
                BtDisconnectDisable();
                BtMenuDisable();

                if (menuStrip1.InvokeRequired)
                {
                    menuStrip1.Invoke((MethodInvoker)(() =>
                    {
                        ToolStripMenuItemsDeviceDisable();
                    }));
                }
                else
                {
                    ToolStripMenuItemsDeviceDisable();
                }
            }
        }
        /// <summary>
        /// True only when the reader reports function 4170 and the device name begins with the
        /// given prefix. A missing Supports object or missing device info gives false.
        /// </summary>
        private bool SupportsAutoScan()
        {
            if (reader.Supports == null) return false;
            else
            {
                if (reader.Supports.Function(4170))
                {
                    if ((deviceInfo != null) && 
                        (deviceInfo.Name.StartsWith("STK915")))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Saves both settings stores, then closes the link. Unless connectioncloseforced or
        /// NoStxEtxCommandsAllowed is set, ConnectionClose(true) sends the restart request before
        /// closing.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            util.saveGlobalSettings(globalsettings);
            Settings_save();
            ConnectionClose(true);
        }
        /// <summary>
        /// Starts a fresh HTML page with the stylesheet used for menu tables and input boxes. The
        /// source is kept in sHtmldoc so later text can be appended to it.
        /// </summary>
        private void HtmlNewPage()
        {
            string htmldoc = "<!doctype html>" +
                    "<html>\r\n" +
                    "<head>" +
                        "<meta charset = utf - 8>\r\n" +
                    "<style>\r\n" +
                    "body {" +
                        "font-family: calibri; " +
                    "}" +
                    "a { " +
                        "text-decoration: none; " +
                        "color: blue; " +
                    "}" +
                    "table {" +
                        "width:100%;" +
                    "}" +
                    "tr {" +
                        "background-color: lightgray;" +
                    "}" +
                    "tr:nth-child(odd) {" +
                        "background-color: #e4ebf2;" +
                    "}" +
                    "td {" +
                        "border-top: 2px solid white; " +
                        "border-right: 0px; " +
                        "border-left: 0px;" +
                    "}" +
                    "div.table { " +
                        "display: table; " +
                        "border-collapse:collapse; " +
                        "width:100%; " +
                    "}" +
                    "div.tr { " +
                        "display:table-row; " +
                        "border:thin solid red; " +
                    "}" +
                    "div.td { " +
                        "display:table-cell; " +
                        "padding: 5px; " +
                        "border:thin solid blue; " +
                        "width: 200px; " +
                        "background-color: lightblue;" +
                    "}" +
                    "input { " +
                        "background: gainsboro; " +
                        "padding: 0.3em; " +
                        "border: none; " +
                    "}" +
                    " </style></head><body>";

            webBrowser1.sHtmldoc = htmldoc;
            webBrowser1.SetText(htmldoc);
            // Gives the browser control a chance to load the new document before elements are
            // added to its Body.
            Application.DoEvents();
        }
        /// <summary>
        /// Worker loop. Each pass reads whatever the reader has, appends it to rxbuffer, then
        /// consumes the buffer: escape sequences, complete CRLF lines, a prompt, or an idle
        /// remainder. Exceptions inside a pass are logged and the loop goes on, so only
        /// cancellation ends it.
        /// </summary>
        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The tbody that receives menu rows in the web view. It is local to one worker run and
            // is created on the first line or by a "SmartRead v" heading.
            HtmlElement vhtmltbody = null;
            BackgroundWorker worker = sender as BackgroundWorker;
            bgWorkerWillTerminate = false;

            DateTime previousRxDate = DateTime.Now;
            DateTime lastCrDate = DateTime.Now;
            TimeSpan ts = lastCrDate - lastCrDate;        //! initialize
            // Each worker run starts on a blank page. Restarting the worker after a dialog
            // therefore also clears the web view.
            HtmlNewPage();
            string newcontent = "";
            while (true)
            {
                // Cancellation is checked once per outer pass. When idle, a pass takes at least
                // the 100 ms sleep, so StopBackgroundWorker's 200 ms polls normally see the worker
                // end within a few checks.
                if (worker.CancellationPending == true)
                {
                    System.Diagnostics.Debug.Print("bgWorker: CancellationPending == true " + DateTime.Now.ToString("hh:mm:ss.fff"));
                    e.Cancel = true;
                    break;
                }
                try
                {
                    newcontent = HaveConnectedReader ? reader.ReadExisting() : "";
                    if (newcontent != "")
                    {
                        rxbuffer += newcontent;
                        previousRxDate = DateTime.Now;
                        if(SL_action.Text != "RX") SL_action.Text = "RX";
                    }
                    else
                    {
                        // Nothing arrived, so the thread sleeps instead of spinning, and the RX
                        // indicator is reset to "---".
                        Thread.Sleep(100);
                        SL_action.Text = "---";
                    }

                    while (rxbuffer.Count() > 0)
                    {
                        if (rxbuffer.Contains("\r\n"))
                        {
                            lastCrDate = DateTime.Now;
                        }

                        ts = DateTime.Now - lastCrDate;

                        // Seeing the reset message ends the session. bgWorkerWillTerminate is set
                        // first, because ConnectionClose calls StopBackgroundWorker from this same
                        // thread. That wait ends only through this flag, since IsBusy stays true
                        // while this code runs.
                        if (rxbuffer.Contains("System reset initiated"))
                        {
                            System.Diagnostics.Debug.Print("bgWorker: System reset initiated reveived " + DateTime.Now.ToString("hh:mm:ss.fff"));
                            if (_log != null) _log.Write("reveived: [System reset initiated]");
                            bgWorkerWillTerminate = true;
                            richTextBox1.scrolltext = true;
                            connectioncloseforced = true;
                            ConnectionClose(false);
                            break;
                        }

                        if (rxbuffer.Contains("[Q] Exit & Save"))
                        {
                            menuExitSaveCancel = true;
                        }
                        // Idle flush rule: text with no line end is shown once more than 200 ms (4
                        // × 50) have passed since the last CRLF and more than 100 ms (2 × 50)
                        // since the last data. For example, a prompt with no CRLF received 150 ms
                        // ago, with the last CRLF 300 ms ago, is flushed.
                        const int bytetime = 50;
                        int diff = (int)((DateTime.Now - previousRxDate).TotalMilliseconds);
                        if ((ts.TotalMilliseconds > 4 * bytetime) && (diff > 2 * bytetime))
                        {
                                Debug.WriteLine("CrTime:" + ((int)ts.TotalMilliseconds).ToString() + " ByteTime:" + diff.ToString() + " Buffer: " + rxbuffer.Replace("\r", "<CR>").Replace("\n", "<LF>").Replace("\u001b", "<ESC>"));
                            if (webBrowser1.Visible)
                            {
                                // A buffer ending in "): " is treated as the reader asking for a
                                // value. The web view then shows the text as a label followed by a
                                // text box named "daten", and HtmlElementInput_KeyPress sends the
                                // entry.
                                if (rxbuffer.EndsWith("): "))       //reader ask for input
                                {
                                    webBrowser1.AddHtmlElement(webBrowser1.GetHtmlDocument().Body, "label", rxbuffer);
                                    string[,] attribs = 
                                    {
                                        { "id", "daten" },
                                        { "name", "daten" },
                                        { "type", "text" }
                                    };
                                    HtmlElement vinput = webBrowser1.AddHtmlElement(webBrowser1.GetHtmlDocument().Body, "input", "", attribs);
                                    webBrowser1.AddHtmlElementEventHandler(vinput, new HtmlElementEventHandler(HtmlElementInput_KeyPress));
                                    vinput.Focus();
                                    rxbuffer = "";
                                    break;
                                }
                            }
                            // An escape sequence at the start of the buffer is consumed on its
                            // own, and the loop goes round again with what follows it.
                            if (rxbuffer.StartsWith("\u001b["))
                            {
                                rxbuffer = HandleESCseq(rxbuffer);
                                continue;
                            }
                            else
                            {
                                if(richTextBox1.Visible) richTextBox1.BoxAppendText(rxbuffer, txtcolor, bkcolor, txtfontstyle);
                                else
                                {
                                    webBrowser1.AddHtmlElement(webBrowser1.GetHtmlDocument().Body,"p",rxbuffer);
                                }
                                rxbuffer = "";
                                break;
                            }
                        }

                        // Line path: the text up to and including the first CRLF is cut off and
                        // shown. For "abc\r\ndef", line is "abc\r\n" and rxbuffer becomes "def".
                        int cr = rxbuffer.IndexOf("\r\n");
                        if (cr != -1)
                        {
                            System.Diagnostics.Debug.WriteLine("rxbuffer :" + rxbuffer.Replace("\r", "<CR>").Replace("\n", "<LF>").Replace("\u001b", "<ESC>"));
                            lastCrDate = DateTime.Now;
                            // A CRLF followed by ">" drops those three characters and appends a
                            // table close and ">" to the stored page source only. The displayed
                            // document is not changed.
                            if (rxbuffer.StartsWith("\r\n>"))
                            {
                                rxbuffer = rxbuffer.Substring(3);

                                webBrowser1.sHtmldoc +="</table><br>";
                                webBrowser1.sHtmldoc +=">";
                                continue;
                            }
                            else
                            {
                                if (rxbuffer.StartsWith("\u001b["))
                                {
                                    rxbuffer = HandleESCseq(rxbuffer);
                                    continue;
                                }
                                else
                                {
                                    string line = rxbuffer.Substring(0, cr + 2);
                                    rxbuffer = rxbuffer.Substring(cr + 2);
                                    System.Diagnostics.Debug.WriteLine("text: " + line.Replace("\r", "<CR>").Replace("\n", "<LF>").Replace("\u001b", "<ESC>"));
                                    System.Diagnostics.Debug.WriteLine("rxbuffer 2: " + rxbuffer.Replace("\r", "<CR>").Replace("\n", "<LF>").Replace("\u001b", "<ESC>"));

                                    // AppendLine gets the style fields by ref, so escape codes
                                    // inside the line update the state used for the following
                                    // lines.
                                    if (richTextBox1.Visible) line = richTextBox1.AppendLine(line, ref txtcolor, ref bkcolor, ref txtfontstyle);
                                    else
                                    {
                                        // A line containing "SmartRead v" becomes an h3 heading,
                                        // with its CRLF removed, and opens a new table. Later menu
                                        // lines go into that table's tbody.
                                        if (line.IndexOf("SmartRead v") != -1)
                                        {
                                            webBrowser1.AddHtmlElement(webBrowser1.GetHtmlDocument().Body, "h3", line.Substring(0, line.Length - 2));
                                            HtmlElement table = webBrowser1.AddHtmlElement(webBrowser1.GetHtmlDocument().Body, "table", "");
                                            vhtmltbody = webBrowser1.AddHtmlElement(table, "tbody", "");
                                        }
                                        else
                                        {
                                            if (vhtmltbody == null)
                                            {
                                                HtmlElement table = webBrowser1.AddHtmlElement(webBrowser1.GetHtmlDocument().Body, "table", "");
                                                vhtmltbody = webBrowser1.AddHtmlElement(table, "tbody", "");
                                            }

                                            WebAddSmartLine(vhtmltbody, line);
                                        }
                                    }

                                    // The loop is left when the remainder's first CRLF is its last
                                    // two characters. For the remainder "x\r\n", the index 1 is
                                    // greater than 3 - 3 = 0, so that line is shown on a later
                                    // pass. With no CRLF left, -1 is never greater, so the loop
                                    // goes on to the break below.
                                    if ((rxbuffer.IndexOf("\r\n") > rxbuffer.Count() - 3))      //if we have no new left line, exit and wait for more data.
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                catch (TimeoutException _e)
                {
                    System.Diagnostics.Debug.Print("\r\nbgWorker: Timeout: " + _e.ToString());
                }
                catch (Exception _e)
                {
                    System.Diagnostics.Debug.Print("\r\nbgWorker: Execption: " + _e.ToString());
                }
            }
            System.Diagnostics.Debug.Print("\r\nbgWorker: Terminated at " + DateTime.Now.ToString("hh:mm:ss.fff"));
            bgWorkerWillTerminate = true;
        }

        /// <summary>
        /// Finds the value part at the end of a line: text in braces, then angle brackets, then one
        /// character in parentheses, each followed by CRLF. It returns the first success, or the
        /// failed last match, so callers test Success.
        /// </summary>
        private Match DispVariable(string line)
        {
            string lookfor = @"\{[\w\W]*\}\r\n";

            Regex pattern = new Regex(lookfor);
            Match match = pattern.Match(line);
            if (match.Success) return match;
            else
            {
                lookfor = @"<[\w\W]*>\r\n";
                pattern = new Regex(lookfor);
                match = pattern.Match(line);
                if (match.Success) return match;
                else
                {
                    lookfor = @"\([\W\w]?\)\r\n";
                    pattern = new Regex(lookfor);
                    match = pattern.Match(line);
                    if (match.Success) return match;
                    else return match;
                }
            }
        }
        /// <summary>
        /// Turns one menu line into a table row. Hotkeys written as a bracketed word character
        /// become links. A trailing value is shown in its own cell, with &lt;X&gt;, &lt; &gt;, (X)
        /// and ( ) shown as Yes, No, Selected and Unselected. A line that starts with CRLF adds
        /// nothing.
        /// </summary>
        private void WebAddSmartLine(HtmlElement tbody, string line)
        {
            int crpos = line.IndexOf("\r\n");
            if (crpos == 0)
            {
                return;
            }
            /*?Wakeup....................(X)*/
            string hotkey = @"\[\w\]";
            Regex pattern = new Regex(hotkey);
            Match mc = pattern.Match(line);
            Match mv = DispVariable(line);       // ... <x>, ... {..} , ... (..) 

            // The row is added before the cells are worked out, so every line that reaches here
            // adds exactly one row, even if it ends up with a single empty cell.
            HtmlElement vhtmltr = webBrowser1.AddHtmlElement(tbody, "tr", "");
            if (mc.Success)
            {
                HtmlElement vhtmltd1 = webBrowser1.AddHtmlElement(vhtmltr, "td", "");
                // The first cell links the hotkey character, for example "A", with the line up to
                // and including the closing bracket as its text, for example "[A]".
                webBrowser1.AddHtmlLink(vhtmltd1, line.Substring(mc.Index + 1, 1), "", line.Substring(0, mc.Index + 3));
                if (mv.Success)
                {
                    HtmlElement vhtmltd2 = webBrowser1.AddHtmlElement(vhtmltr, "td", "");
                    string start = "";
                    // Text before the bracket is put in front of the label, so the whole leading
                    // text still appears in the link.
                    if (mc.Index > 0) start = line.Substring(0, mc.Index); //text before [
                    int ldots = line.IndexOf("...");
                    // Without a dotted leader, the label ends where the value starts.
                    if (ldots == -1)
                        ldots = mv.Index;

                    // The label runs from just after "[k] " up to the dots. The length ldots -
                    // Index - Length - 1 leaves out the bracket (length 3) and one space. For "[A]
                    // Wakeup...." the label is "Wakeup".
                    webBrowser1.AddHtmlLink(vhtmltd2, line.Substring(mc.Index + 1, 1), "", start + line.Substring(mc.Index + mc.Length + 1, ldots - mc.Index - mc.Length - 1));
                    string disp = mv.Value.Replace("\r\n", "");
                    switch (disp)
                    {
                        case "<X>":
                            disp = "Yes";
                            break;
                        case "< >":
                            disp = "No";
                            break;
                        case "(X)":
                            disp = "Selected";
                            break;
                        case "( )":
                            disp = "Unselected";
                            break;
                    }
                    webBrowser1.AddHtmlElement(vhtmltr, "td", disp);
                }
                else
                {
                    // A line with several hotkeys and no value is split into one link per hotkey.
                    // For "[1] One [2] Two\r\n", the first link text is " One " (from 3, length 8
                    // - 3 = 5). The loop body does not run for two matches, then "[2]" and " Two"
                    // (from 11 to the CRLF at 15) are added.
                    MatchCollection ml = pattern.Matches(line);
                    HtmlElement vhtmltd2 = webBrowser1.AddHtmlElement(vhtmltr, "td", "");
                    if (ml.Count == 1)
                    {
                        webBrowser1.AddHtmlLink(vhtmltd2, line.Substring(mc.Index + 1, 1), "", line.Substring(mc.Index + 3, crpos - mc.Index - 3));
                    }
                    else
                    {
                        webBrowser1.AddHtmlLink(vhtmltd2, line.Substring(mc.Index + 1, 1), "", line.Substring(mc.Index + 3, ml[1].Index - mc.Index - 3));
                        int i = 1;
                        for (;i<ml.Count-1; i++)
                        {
                            webBrowser1.AddHtmlLink(vhtmltd2, line.Substring(ml[i].Index + 1, 1), "", line.Substring(ml[i].Index, 3));
                            webBrowser1.AddHtmlLink(vhtmltd2, line.Substring(ml[i].Index + 1, 1), "", line.Substring(ml[i].Index + 3, ml[i + 1].Index - ml[i].Index - 3));
                        }
                        webBrowser1.AddHtmlLink(vhtmltd2, line.Substring(ml[i].Index + 1, 1), "", line.Substring(ml[i].Index, 3));
                        webBrowser1.AddHtmlLink(vhtmltd2, line.Substring(ml[i].Index + 1, 1), "", line.Substring(ml[i].Index + 3, crpos - ml[i].Index - 3));
                    }
                }
            }
            else
            {
                webBrowser1.AddHtmlElement(vhtmltr, "td", "");
                // Lines shorter than three characters before their CRLF get just the empty first
                // cell.
                if (crpos >= 3)
                {
                    if (mv.Success == false)
                    {
                        webBrowser1.AddHtmlElement(vhtmltr, "td", line.Substring(0, crpos));
                        HtmlElement vhtmltd3 = webBrowser1.AddHtmlElement(vhtmltr, "td", "");     //Filler
                        // Only plain text rows scroll the view. This keeps the newest output
                        // visible as the page grows.
                        vhtmltd3.ScrollIntoView(false);
                    }
                    else
                    {
                        // The label stops three characters before the value, and the value runs
                        // from its start up to the CRLF.
                        webBrowser1.AddHtmlElement(vhtmltr, "td", line.Substring(0, mv.Index - 3));
                        webBrowser1.AddHtmlElement(vhtmltr, "td", line.Substring(mv.Index, crpos - mv.Index));
                    }
                }

            }
        }

        /// <summary>
        /// When Enter (key code 13) is pressed in a "daten" input box, its value is sent one ASCII
        /// byte every 100 ms and then a carriage return. For "12" this takes about 200 ms before
        /// the 13 is sent. Characters outside ASCII are encoded as '?'.
        /// </summary>
        private void HtmlElementInput_KeyPress(object sender, HtmlElementEventArgs e)
        {
            if (e.KeyPressedCode == 13)
            {
                HtmlElement vinput = (HtmlElement)sender;
                string data = vinput.GetAttribute("value");

                byte[] byteArray = Encoding.ASCII.GetBytes(data);

                for (int i = 0; i < byteArray.Length; i++)
                {
                    SendChar(byteArray[i]);
                    Thread.Sleep(100);
                }
                SendChar(13);
            }
        }
        /// <summary>
        /// Consumes one escape sequence at the start of text and returns the rest. A cursor-home
        /// sequence is dropped. For clear-screen, everything up to the last clear-screen in the
        /// text is dropped and both views are cleared. Otherwise the SGR codes of the sequence
        /// are applied to the current text style and colours.
        /// </summary>
        private string HandleESCseq(string text)
        {
            // A cursor-home sequence has no effect on either view, so only its three characters
            // are removed.
            if (text.StartsWith("\u001B[H"))
            {
                text = text.Substring("\u001B[H".Length);
                return text;
            }

            if (text.StartsWith("\u001B[2J"))
            {
                // Jumping to the last clear-screen in the text drops everything before it, since
                // it would be wiped anyway. For example, "A<ESC>[2JB<ESC>[2JC" leaves "C" with
                // both views cleared.
                int p = text.LastIndexOf("\u001B[2J");
                text = text.Substring(p + "\u001B[2J".Length);
                richTextBox1.BoxClear();
                HtmlNewPage();
                menuExitSaveCancel = false;
                return text;
            }

            // A sequence ends at its final byte ('@' to '~'). Only SGR ("m") is applied; any other
            // sequence, and an unfinished one, is dropped.
            int start = "\u001B[".Length;
            int pos_of_m = start;
            while (pos_of_m < text.Length && (text[pos_of_m] < '@' || text[pos_of_m] > '~')) pos_of_m++;
            if (pos_of_m == text.Length || text[pos_of_m] != 'm') return text.Substring(Math.Min(pos_of_m + 1, text.Length));

            // For "<ESC>[1;31mHello", the scan stops at 'm' at index 6, code is "1;31", bold and
            // red are set, and "Hello" is returned. "<ESC>[K..." returns the text after the 'K'.
            // An unfinished "<ESC>[1;3" returns an empty string.
            string code = text.Substring(start, pos_of_m - start);
            string[] codearray = code.Split(new char[] { ';' });

            // Each code replaces the current setting, so "1;4" ends as underline only. Unknown
            // codes such as 38 or 90 are ignored, and an empty code from "<ESC>[m" is ignored as
            // well, not treated as a reset.
            for (int pos = 0; pos < codearray.Count(); pos++)
            {
                switch (codearray[pos])
                {
                    case "0":
                        txtfontstyle = FontStyle.Regular;
                        break;
                    case "1":
                        txtfontstyle = FontStyle.Bold;
                        break;
                    case "3":
                        txtfontstyle = FontStyle.Italic;
                        break;
                    case "4":
                        txtfontstyle = FontStyle.Underline;
                        break;
                    case "30":
                        txtcolor = Color.Black;
                        break;
                    case "31":
                        txtcolor = Color.Red;
                        break;
                    case "32":
                        txtcolor = Color.Green;
                        break;
                    case "33":
                        txtcolor = Color.Yellow;
                        break;
                    case "34":
                        txtcolor = Color.Blue;
                        break;
                    case "35":
                        txtcolor = Color.Magenta;
                        break;
                    case "36":
                        txtcolor = Color.Cyan;
                        break;
                    case "37":
                        txtcolor = Color.White;
                        break;
                    case "40":
                        bkcolor = Color.Black;
                        break;
                    case "41":
                        bkcolor = Color.Red;
                        break;
                    case "42":
                        bkcolor = Color.Green;
                        break;
                    case "43":
                        bkcolor = Color.Yellow;
                        break;
                    case "44":
                        bkcolor = Color.Blue;
                        break;
                    case "45":
                        bkcolor = Color.Magenta;
                        break;
                    case "46":
                        bkcolor = Color.Cyan;
                        break;
                    case "47":
                        bkcolor = Color.White;
                        break;
                    default:
                        break;
                }
            }
            text = text.Substring(pos_of_m + 1);
            return text;
        }
        /// <summary>
        /// Marshals the colour change to the status strip's thread when needed. A label that is not
        /// placed on a strip is left unchanged.
        /// </summary>
        private void SL1_SetBackColor(Color c)
        {
            if (SL1.GetCurrentParent() != null)
            {
                if (SL1.GetCurrentParent().InvokeRequired)
                {
                    SL1.GetCurrentParent().Invoke((MethodInvoker)(() =>
                    {
                        SL1.BackColor = c;
                    }));
                }
                else
                {
                    SL1.BackColor = c;
                }
            }
        }
        /// <summary>
        /// Invoke-safe because ConnectionClose can run on the worker thread.
        /// </summary>
        private void BtDisconnectDisable()
        {
            if (BtDisconnect.InvokeRequired)
            {
                BtDisconnect.Invoke((MethodInvoker)(() =>
                {
                    BtDisconnect.Enabled = false;
                }));
            }
            else
            {
                BtDisconnect.Enabled = false;
            }
        }
        private void BtMenuDisable()
        {
            if (BtMenu.InvokeRequired)
            {
                BtMenu.Invoke((MethodInvoker)(() =>
                {
                    BtMenu.Enabled = false;
                }));
            }
            else
            {
                BtMenu.Enabled = false;
            }
        }
        /// <summary>
        /// Application.Exit raises FormClosing, which calls ConnectionClose(true) a second time. By
        /// then reader is null, so that call only resets the status display.
        /// </summary>
        private void ToolStripMenuItem_exit_Click(object sender, EventArgs e)
        {
            ConnectionClose(true);
            Application.Exit();
        }

        /// <summary>
        /// Sends one byte, taken from the low 8 bits of code. Nothing is sent without a connected
        /// reader.
        /// </summary>
        public void SendChar(int code)
        {
            byte[] tbuffer = new byte[] { (byte)(code) };
            if (HaveConnectedReader) reader.TransmitRaw(tbuffer);
        }

        /// <summary>
        /// Sends byte 24, Ctrl-X, which the Enter Menu tooltip describes as entering the SMART Read
        /// menu. Text box scrolling is switched off even when nothing could be sent.
        /// </summary>
        public void SendCTRLX()
        {
            byte[] tbuffer = new byte[] { 24 };
            if (HaveConnectedReader) reader.TransmitRaw(tbuffer);
            richTextBox1.scrolltext = false;
        }

        /// <summary>
        /// Each typed character is sent as one byte, and Ctrl-V sends the clipboard text as ASCII.
        /// With Local Echo off the key is marked handled, so the box shows only what the reader
        /// sends back.
        /// </summary>
        private void RichTextBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            byte[] tbuffer = new byte[] { (byte)(e.KeyChar) };
            if (tbuffer[0] == 22)   //CTRL-V
            {
                tbuffer = Encoding.ASCII.GetBytes(Clipboard.GetText());
            }
            if (HaveConnectedReader) reader.TransmitRaw(tbuffer);
            if (!ToolStripMenuItem_localEcho.Checked)
                e.Handled = true;
        }
        /// <summary>
        /// Pressing the button stops its blinking for good. AutoScan-capable readers open their
        /// configuration dialog instead of receiving a menu key.
        /// </summary>
        private void BtMenu_Click(object sender, EventArgs e)
        {
            btMenuPressed = true;
            BtMenu.BackColor = SystemColors.Control;
            if (SupportsAutoScan())
            {
                ToolStripMenuItem_AutoScan_Click(null, null);
            }
            else
            {
                // The first listed device is sent a single fixed character instead of Ctrl-X.
                if (deviceInfo != null && deviceInfo.Name == "STK1300") SendChar(109);        //20.12.2005 / Vector CANport 1300
                else SendCTRLX();
                if(richTextBox1.Visible) richTextBox1.Focus();
                else if(webBrowser1.Visible) webBrowser1.Focus();
            }
        }
        private void BtReconnect_Click(object sender, EventArgs e)
        {
            Restart_and_reconnectReader(false);
        }
        /// <summary>
        /// Resumes SmartRead. A DeviceNotReady answer is tolerated, and any other failure closes
        /// the connection. Serial readers are then always closed and reopened at 9600 baud with
        /// DetectCurrent, even after a successful resume, followed by a Suspend and Resume. Any
        /// failure there also closes the connection.
        /// </summary>
        private void SmartReadResume()
        {
            try
            {
                try
                {
                    reader.SmartRead.Resume();
                }
                catch (StxEtxException exc)
                {
                    if (exc.Code != StxEtxError.DeviceNotReady) throw;      //! Serial communication failed we need to reopen serial port
                }

                if (reader.Device.Type == ConnectionType.Serial)
                {
                    reader.Close();
                    if (_log != null) _log.Write("Reconnect to: " + selectedDevice.ToString());
                    try
                    {
                        reader.Initialize(false, InitStrategy.DetectCurrent, 9600);
                        try
                        {
                            reader.SmartRead.Suspend();
                            reader.SmartRead.Resume();
                        }
                        catch (StxEtxException e)
                        {
                            if (e.Code != StxEtxError.DeviceNotReady) throw new StxEtxException(e.Message);        //Probably TerminalMode == true
                        }
                    }
                    catch
                    {
                        ConnectionClose(false);
                    }
                }
            }
            catch
            {
                if (_log != null) _log.Write("Error SmartRead Resume, closing Port");
                ConnectionClose(false);
            }
        }

        /// <summary>
        /// Installed on the reader in ConnectionInit. The port is already closing, so the forced
        /// flag makes ConnectionClose skip the restart request.
        /// </summary>
        private void SerialPortClosingHandler(object sender, EventArgs e)
        {
            System.Diagnostics.Debug.Print("Serial Port: Main ClosingPortHandler");
            connectioncloseforced = true;
            ConnectionClose(false);
        }
        /// <summary>
        /// Sets up a newly obtained reader: stops any old worker, clears buffers and views, reads
        /// device info, picks the terminal or web view and local echo setting, enables the
        /// controls, and starts the worker. If anything fails while the device is being read, it
        /// falls back to terminal mode with no STX/ETX commands.
        /// </summary>
        private void ConnectionInit()
        {
            if (reader != null)
            {
                // The worker must be stopped before rxbuffer and the views are cleared. Otherwise
                // it could still be appending old text.
                StopBackgroundWorker();
                connectioncloseforced = false;
                if (reader.NoInit) NoStxEtxCommandsAllowed = true;
                rxbuffer = "";
                richTextBox1.BoxClear();
                HtmlNewPage();
                menuExitSaveCancel = false;
                if (reader != null) SL_Interface.Text = reader.TargetName;

                //STK2131 Serial is always Bluetooth
                if ((selectedDevice.Type == ConnectionType.Serial) && (reader.InitStrategy == InitStrategy.AssumeSelected)) NoStxEtxCommandsAllowed = true;
                //  STK13xx   SerialDevice == CanPort 
                if (selectedDevice.Type == ConnectionType.Serial) TerminalMode = true;

                if (!NoStxEtxCommandsAllowed)
                {
                    try
                    {
                        if (reader != null)
                        {
                            reader.PortClosingEventHandler = new EventHandler(SerialPortClosingHandler);
                            deviceInfo = reader.SystemControl.ReadDeviceInfo(false);
                            if (deviceInfo != null) SL1.Text = "connected to: " + deviceInfo.ToString();
                            SL1.BackColor = Color.LightSteelBlue;
                            // SmartRead is resumed for every reader except a serial one with the
                            // name given here.
                            if ((reader.Device.Type != ConnectionType.Serial) || (reader.Device.Type == ConnectionType.Serial && reader.Name != "SLD1000")) SmartReadResume();
                            if (Regex.IsMatch(deviceInfo.Name, "(STK2720|STK2100|STK2300|STK2002|STK2010)"))  //! New Bluetooth devices needs local echo
                            {
                                ToolStripMenuItem_localEcho.Checked = true;
                            }
                            else
                            {
                                ToolStripMenuItem_localEcho.Checked = false;
                            }

                            // The HTML menu view is used only for SmartRead readers outside
                            // terminal mode when ANSI terminal is not preferred. Every other case
                            // gets the editable text box.
                            if(reader != null && reader.Supports.SmartRead && TerminalMode == false && ToolStripMenuItem_preferANSITerminal.Checked == false)
                            {
                                richTextBox1.Visible = false;
                                webBrowser1.Visible = true;
                            }
                            else
                            {
                                webBrowser1.Visible = false;
                                richTextBox1.Visible = true;
                                richTextBox1.ReadOnly = false;
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        NoStxEtxCommandsAllowed = true;
                        SL1.Text = "Error: " + e.Message;
                        webBrowser1.Visible = false;
                        richTextBox1.Visible = true;
                        richTextBox1.ReadOnly = false;
                    }
                }
                else
                {
                    // Terminal-only connection: the status shows the target, plus the baud rate
                    // for serial links, on a grey background, and local echo is switched on.
                    SL1.Text = "connected to: " + reader.TargetName;
                    if (selectedDevice.Type == ConnectionType.Serial)
                        SL1.Text += " with " + reader.Baudrate.ToString() + " baud";
                    SL1.BackColor = Color.LightGray;
                    if(TerminalMode || ToolStripMenuItem_preferANSITerminal.Checked)
                    {
                        webBrowser1.Visible = false;
                        richTextBox1.Visible = true;
                        richTextBox1.ReadOnly = false;
                    }
                    else
                    {
                        richTextBox1.Visible = false;
                        webBrowser1.Visible = true;
                    }
                    ToolStripMenuItem_localEcho.Checked = true;
                }

                //connected ?
                if (reader != null)
                {
                    BtDisconnect.Enabled = true;
                    BtMenu.Enabled = true;
                    // Only the first reader's log writer is adopted. Later readers keep writing
                    // through this same object.
                    if (_log == null)
                    {
                        _log = reader.logwriter;
                        if (_log.isopen) ToolStripMenuItem_clearLogfile.Visible = true;
                        else ToolStripMenuItem_clearLogfile.Visible = false;
                    }
                    // Started last, after the view and style state are set, so the first received
                    // text goes to the right view.
                    bgWorker.RunWorkerAsync();
                }
            }
            // The menu state is set from the real connection state, so a reader that failed to
            // open leaves the device items disabled.
            if (reader != null) EnableMenuItemsRequiringConnectedReader(HaveConnectedReader);
        }

        /// <summary>
        /// Tears down the connection and always ends in the not-connected display. With doreset,
        /// and only if the close is not forced and STX/ETX commands are allowed, SmartRead is
        /// suspended and a restart request is sent and flushed before the port is closed. The "+"
        /// and "!" marks on the status text show how far the close got.
        /// </summary>
        private void ConnectionClose(bool doreset)
        {
            try
            {
                EnableMenuItemsRequiringConnectedReader(false);
                System.Diagnostics.Debug.Print("ConnectionClose: Start at " + DateTime.Now.ToString("hh:mm:ss.fff"));
                SL1.Text = "closing connection please wait ";
                if (_log != null) _log.Write("Closing connection");
                SL1.Text += "+";

                if (reader != null)
                {
                    STTMessageBox nomsg = null;
                    try
                    {
                        // The worker is stopped before any request is sent, so its ReadExisting
                        // calls cannot take the reader's reply.
                        StopBackgroundWorker();
                        if (HaveConnectedReader)
                        {
                            if (!connectioncloseforced)
                            {
                                if (doreset && (!NoStxEtxCommandsAllowed))
                                {
                                    nomsg = STTMessageBox.ShowInfo("restart reader... please wait ", "", "Info", MessageBoxIcon.Asterisk, FormStartPosition.CenterScreen, false, null);
                                    reader.SmartRead.Suspend();
                                    // Gives the reader 500 ms after Suspend before the restart
                                    // request is sent.
                                    Thread.Sleep(500);
                                    reader.StxEtxRequest("1000");             //send: Escape
                                    reader.Flush();
                                }
                            }
                            SL1.Text += "+";
                        }
                        if (reader != null)
                        {
                            // Errors from Close are ignored, so reader is set to null even when
                            // the port was already gone.
                            try
                            {
                                reader.Close();
                            }
                            catch
                            {
                            }
                            reader = null;

                            if (_log != null) _log.Write("Connection closed");
                            SL1.Text += "+";
                        }
                    }
                    catch (System.IO.IOException exc)
                    {
                        System.Diagnostics.Debug.Print("ConnectionClose: Error Closing Connection: " + exc.ToString());
                        if (_log != null) _log.Write("ConnectionClose: Error Closing Connection: " + exc.ToString());
                        SL1.Text += "!";
                    }
                    catch (Exception e001)
                    {
                        SL1.Text += "!";
                        System.Diagnostics.Debug.Print("ConnectionClose: Error Closing Connection: " + e001.ToString());
                        if (_log != null) _log.Write("ConnectionClose: Error Closing Connection: " + e001.ToString());
                    }
                    // The "please wait" box, if one was shown, is closed after the close attempt
                    // whether it succeeded or threw.
                    if (nomsg != null) nomsg.Close();
                    if (nomsg != null) nomsg.Dispose();
                    if (nomsg != null) nomsg = null;
                }
                System.Diagnostics.Debug.Print("ConnectionClose: Connection Closed at " + DateTime.Now.ToString("hh:mm:ss.fff"));

                rxbuffer = "";
                ShowNotConnectedStatus();
                SL_Interface.Text = "";
                richTextBox1.SetReadOnly(true);
                // reader is normally null by now, so this applies the disconnected menu state.
                EnableMenuItemsRequiringConnectedReader(HaveConnectedReader);
            }
            catch (Exception e)
            {
                SL1.Text += "!";
                System.Diagnostics.Debug.Print("ConnectionClose: Error: " + e.ToString());
                if (_log != null) _log.Write("ConnectionClose: Error: " + e.ToString());
            }
            System.Diagnostics.Debug.Print("ConnectionClose: Finished at " + DateTime.Now.ToString("hh:mm:ss.fff"));
        }
        private void ShowNotConnectedStatus()
        {
            SL1.Text = "not connected";
            SL1_SetBackColor(Color.Red);
        }
        /// <summary>
        /// Requests cancellation, then polls every 200 ms for up to 20 tries, about 4 seconds. It
        /// stops early once the worker is no longer busy or has flagged its end. If the worker is
        /// still running after that, the method returns anyway.
        /// </summary>
        private void StopBackgroundWorker()
        {
            System.Diagnostics.Debug.Print("StopBackgroundWorker: Beginn at " + DateTime.Now.ToString("hh:mm:ss.fff"));
            bgWorker.CancelAsync();
            for (int i = 0; i < 20; i++)
            {
                Thread.Sleep(200);
                if ((bgWorker.IsBusy == false) || (bgWorkerWillTerminate)) break;
            }
            System.Diagnostics.Debug.Print("StopBackgroundWorker: Finished at " + DateTime.Now.ToString("hh:mm:ss.fff"));
        }
        /// <summary>
        /// Also called by other handlers to clear both views before a dialog. It resets the exit
        /// flag because the menu text it was set from is gone.
        /// </summary>
        private void BtClearDisplay_Click(object sender, EventArgs e)
        {
            richTextBox1.BoxClear();
            HtmlNewPage();
            menuExitSaveCancel = false;
        }

        private void BtDisconnect_Click(object sender, EventArgs e)
        {
            ConnectionClose(false);
        }
        private void ToolStripMenuItem_about_Click(object sender, EventArgs e)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string name = Assembly.GetExecutingAssembly().GetName().Name.ToString();

            MessageBox.Show(name + "\r\nVersion: " + version.Major.ToString()
                + "." + version.Minor.ToString() + " Build: " + version.Build.ToString() +
                "\r\n\r\n© Example Devices Inc. 2020", "About",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Lists the reader's SmartRead configurations in a message box. The worker is stopped and
        /// SmartRead suspended during the request, then both are restarted. If a StxEtxException
        /// escapes, it is swallowed and the worker is not restarted.
        /// </summary>
        private void ToolStripMenuItem_getSMARTReadConfigurations_Click(object sender, EventArgs e) //vgl.17.01.12
        {
            try
            {
                string msg = "Available SMART Read Configurations: \r\n";
                if (HaveConnectedReader)
                {
                    StopBackgroundWorker();
                    reader.SmartRead.Suspend();
                    BtClearDisplay_Click(null, null);
                    string[] configurations = reader.SmartRead.GetConfigurations();
                    foreach (string item in configurations)
                    {
                        msg += "  -  " + item + "\r\n";
                    }
                    MessageBox.Show(msg + "\r\n", "SMART Read Configurations", MessageBoxButtons.OK);
                    reader.SmartRead.Resume();
                    bgWorker.RunWorkerAsync();
                }
            }
            catch (StxEtxException) { }
        }

        /// <summary>
        /// After exporting, the reader is reconnected without a restart through
        /// Restart_and_reconnectReader, which also restarts the worker.
        /// </summary>
        private void ToolStripMenuItem_exportSMARTReadConfiguration_Click(object sender, EventArgs e)   //vgl.17.01.12
        {
            try
            {
                if (HaveConnectedReader)
                {
                    StopBackgroundWorker();
                    reader.SmartRead.Suspend();
                    ImExport.exportSmartReadConfig(reader, SL_action, null);
                    Restart_and_reconnectReader(false);
                }
            }
            catch (StxEtxException) { }
        }

        private void ToolStripMenuItem_printSMARTReadConfiguration_Click(object sender, EventArgs e)   //vgl.17.01.12
        {
            try
            {
                if (HaveConnectedReader)
                {
                    StopBackgroundWorker();
                    reader.SmartRead.Suspend();
                    reader.SmartRead.Resume();
                    ImExport.printSmartReadConfig(reader);
                    Restart_and_reconnectReader(false);
                }
            }
            catch (StxEtxException) { }
        }

        /// <summary>
        /// The menu is disabled before the import starts. Afterwards the reader is restarted and
        /// reconnected so the new configuration is loaded, as the item's "requires restart" tooltip
        /// says.
        /// </summary>
        private void ToolStripMenuItem_importSMARTReadConfiguration_Click(object sender, EventArgs e) //vgl.17.01.12
        {
            try
            {
                if (HaveConnectedReader)
                {
                    EnableMenuItemsRequiringConnectedReader(false);
                    StopBackgroundWorker();
                    reader.SmartRead.Suspend();
                    ImExport.importSmartReadConfig(reader, SL_action, null);
                    Restart_and_reconnectReader(true);
                }
            }
            catch (StxEtxException) { }
        }

        /// <summary>
        /// Runs every second. It blinks the Enter Menu button until it is first pressed, and
        /// detects a link that dropped while Disconnect was still enabled. The disconnected menu
        /// state then disables Disconnect, so the check fires only once per lost link.
        /// </summary>
        private void Timer1_Tick(object sender, EventArgs e)
        {
            if (btMenuPressed == false && BtMenu.Enabled == true)
            {
                if (BtMenu.BackColor == SystemColors.Control) BtMenu.BackColor = Color.Bisque; else BtMenu.BackColor = SystemColors.Control;
            }
            //lost reader connection ?
            if (BtDisconnect.Enabled && (!HaveConnectedReader))
            {
                ShowNotConnectedStatus();
                SL_Interface.Text = "";
                richTextBox1.SetReadOnly(true);
                EnableMenuItemsRequiringConnectedReader(HaveConnectedReader);
            }
        }

        /// <summary>
        /// The pasted text is written into the box and also sent as ASCII, so it appears even with
        /// local echo off.
        /// </summary>
        private void ToolStripMenuItem_Paste_Click(object sender, EventArgs e)
        {
            byte[] buffer = Encoding.ASCII.GetBytes(Clipboard.GetText());
            richTextBox1.AppendText(Clipboard.GetText());
            if (HaveConnectedReader) reader.TransmitRaw(buffer);
        }

        /// <summary>
        /// The interface dialog can replace reader and selectedDevice through ref. If a reader is
        /// still connected afterwards, it is reinitialised, and restarted unless the dialog
        /// returned OK. Otherwise the connector is shown again.
        /// </summary>
        private void ToolStripMenuItem_interfaceSettings_Click(object sender, EventArgs e)  //vgl 17.01.12
        {
            StopBackgroundWorker();
            DialogResult dlgres = DialogResult.None;
            if (HaveConnectedReader)
            {
                StopBackgroundWorker();
                reader.SmartRead.Suspend();
                dlgres = Quabera.InterfaceForm.ShowDialogAndUpdateReader(ref globalsettings, ref reader, ref selectedDevice, true, true);
            }

            if (HaveConnectedReader)
            {
                ConnectionInit();
                if (dlgres != DialogResult.OK)
                {
                    Restart_and_reconnectReader(true);
                }
            }
            else
            {
                ShowNotConnectedStatus();
                SelectReader(false);
            }
        }

        /// <summary>
        /// Shows collected device information in a modal form while SmartRead is suspended and the
        /// worker is stopped, then resumes both.
        /// </summary>
        private void ToolStripMenuItem_getDeviceInfo_Click(object sender, EventArgs e)
        {
            try
            {
                StopBackgroundWorker();
                if (HaveConnectedReader)
                {
                    reader.SmartRead.Suspend();
                    BtClearDisplay_Click(null, null);

                    InfoForm infoform = new InfoForm();
                    infoform.AddData(DeviceUtil.CollectDeviceInfo(reader));
                    infoform.ShowDialog();
                    reader.SmartRead.Resume();
                    bgWorker.RunWorkerAsync();
                }
            }
            catch (StxEtxException) { }
        }
        /// <summary>
        /// Closes the current link, with a restart if requested, waits 2 s, and then tries to
        /// reopen the same device. Only USB devices are searched for again, by matching Port and
        /// Type in a 1000 ms scan. Serial devices are assumed to be present. Any other type, a
        /// miss, a failed open, or discover = true falls back to the connector dialog.
        /// </summary>
        private void Restart_and_reconnectReader(bool restart, bool discover=false)
        {
            Device[] devicelist;
            bool foundDeviceAgain = false;
            if (HaveConnectedReader)
            {
                try
                {
                    ConnectionClose(restart);
                }
                catch { }
            }
            // Gives a restarting reader 2 s to come back before its port is looked for.
            Thread.Sleep(2000);
            if (_log != null) _log.Write("Reconnect to: " + selectedDevice.ToString());

            if(selectedDevice != null && discover == false)
            {
                //is the reconnected device still there ?
                if (selectedDevice.Type == ConnectionType.Usb)     //selectedDevice must be a USB Device/must not be StK411/2520
                {
                    devicelist = Reader.GetPorts(selectedDevice.Type, 1000);  //get available devices
                    if (devicelist != null)
                    {
                        foreach (Device device in devicelist)
                        {
                            if (device.Port == selectedDevice.Port && device.Type == selectedDevice.Type)
                            {
                                foundDeviceAgain = true;
                                break;
                            }
                        }
                    }
                }
                if (selectedDevice.Type == ConnectionType.Serial)
                {
                    foundDeviceAgain = true;
                }
            }

            if (foundDeviceAgain && !discover)
            {
                try
                {
                    // In terminal-only mode the reader is opened without initialisation and
                    // flagged NoInit, which makes ConnectionInit keep STX/ETX commands disabled.
                    if (NoStxEtxCommandsAllowed)
                    {
                        reader = new Reader(selectedDevice, globalsettings.initStrategy, false, globalsettings.Baudrate);
                        reader.NoInit = true;
                    }
                    else reader = new Reader(selectedDevice, globalsettings.initStrategy, true, globalsettings.Baudrate);
                }
                catch
                {
                    foundDeviceAgain = false;
                    ConnectionClose(false);
                }
            }
            if (!foundDeviceAgain)
            {
                StxEtxError connectorError = StxEtxError.None;
                DialogResult dlgres = DialogResult.None;
                try
                {
                    reader = UiUtil.DisplayConnector(ref connectiontype,
                                                        ref globalsettings, ref selectedDevice,
                                                        ref connectorError, ref dlgres,
                                                        false, true, true, true,
                                                        new InitStrategy[] { InitStrategy.AssumeSelected, InitStrategy.DetectCurrent });
                    if (dlgres == DialogResult.Abort)
                        Application.Exit();

                    // The connector's result decides again whether STX/ETX commands are allowed,
                    // so a reader that answers now clears an earlier terminal-only state.
                    if (connectorError == StxEtxError.None)
                    {
                        NoStxEtxCommandsAllowed = false;
                    }
                    if (connectorError == StxEtxError.DeviceNotReady)
                    {
                        NoStxEtxCommandsAllowed = true;
                    }
                }
                catch
                {
                    ConnectionClose(false);
                }
            }
            ConnectionInit();
        }

        /// <summary>
        /// Restarts the reader by closing with a reset. Reconnect and Discover are disabled until
        /// the message is confirmed, then re-enabled so the user can reconnect.
        /// </summary>
        private void ToolStripMenuItem_restart_Click(object sender, EventArgs e)
        {
            try
            {
                if (HaveConnectedReader)
                {
                    EnableMenuItemsRequiringConnectedReader(false);
                    BtReconnect.Enabled = false;
                    BtDiscover.Enabled = false;
                    StopBackgroundWorker();
                    ConnectionClose(true);
                    MessageBox.Show("Device restarted. Please reconnect \r\n", "Device Restart", MessageBoxButtons.OK);
                    BtReconnect.Enabled = true;
                    BtDiscover.Enabled = true;
                    EnableMenuItemsRequiringConnectedReader(HaveConnectedReader);
                }
            }
            catch (StxEtxException) { }
        }

        /// <summary>
        /// Turns key presses in the web view into bytes for the reader. Nothing is sent when no
        /// element has focus or the "daten" input box does, since that box sends its own value on
        /// Enter. An event with the same key value as a handled one is skipped once. Letter keys
        /// send their Keys value, which is the uppercase ASCII code, for example 65 for A.
        /// </summary>
        private void WebBrowser1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (webBrowser1.Document.ActiveElement == null)
            {
                webBrowser1Keyhandled = true;
            }
            else if (webBrowser1.Document.ActiveElement.Name == "daten")
            {
                webBrowser1Keyhandled = true;
            }
            else
            {
                // Trace: the first A is sent and sets the flag; a second event with value 65 only
                // clears the flag; a third A is sent again. A different key is always sent.
                if (webBrowser1Keyhandled == false || (webBrowser1LastKeyValue != e.KeyValue))
                {
                    string s = e.KeyData.ToString();

                    Regex r = new Regex("^[A-Za-z0-9_äÄöÖüÜß]+$", RegexOptions.IgnoreCase);

                    // KeyData.ToString() is one letter for letter keys and "D" and the digit for
                    // digit keys. Names such as "Return" or "Shift, A" are filtered out.
                    if (r.IsMatch(s) && (s.Length == 1 || (s.Length == 2 && s[0] == 'D' && char.IsDigit(s[1]))))
                    {
                        SendChar((byte)(e.KeyValue));
                    }

                    // X or Q while the Exit & Save entry is on screen leaves the menu. The forced
                    // flag makes the close skip the restart request.
                    if (menuExitSaveCancel && ((s == "x" || s == "X" || s == "Q" || s == "q")))     //Will leave menu
                    {
                        connectioncloseforced = true;
                        ConnectionClose(true);
                    }
                    webBrowser1Keyhandled = true;
                }
                else
                {
                    webBrowser1Keyhandled = false;
                }
                // The last key value is only updated on this path, so keys pressed while the input
                // box has focus do not count for the repeat check.
                webBrowser1LastKeyValue = e.KeyValue;
            }
        }

        /// <summary>
        /// A navigation to an about: URL whose path is a single character is cancelled, and that
        /// character is sent to the reader instead. For example, a link to about:A sends 'A'.
        /// </summary>
        private void WebBrowser1_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (e.Url.Scheme == "about")
            {
                if(e.Url.LocalPath.Length == 1)
                {
                    char[] cd = e.Url.LocalPath.ToCharArray();
                    SendChar(cd[0]);
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Switches between the HTML and ANSI views at once when a reader exists. Ctrl-X is sent in
        /// both branches after the switch.
        /// </summary>
        private void ToolStripMenuItem_preferANSITerminal_CheckedChanged(object sender, EventArgs e)
        {
            if (reader != null)
            {
                if (reader.Supports != null && reader.Supports.SmartRead && ToolStripMenuItem_preferANSITerminal.Checked == false)
                {
                    richTextBox1.Visible = false;
                    webBrowser1.Visible = true;
                    webBrowser1.Focus();
                    SendCTRLX();
                }
                else
                {
                    webBrowser1.Visible = false;
                    richTextBox1.Visible = true;
                    richTextBox1.ReadOnly = false;
                    richTextBox1.Focus();
                    SendCTRLX();
                }
            }
        }

        private void ToolStripMenuItem_clearLogfile_Click(object sender, EventArgs e)
        {
            _log.Clear();
        }

        /// <summary>
        /// Discover skips the search for the previous device and goes straight to the connector
        /// dialog.
        /// </summary>
        private void BtDiscover_Click(object sender, EventArgs e)
        {
            Restart_and_reconnectReader(false, true);
        }

        /// <summary>
        /// After the AutoScan dialog closes, a still-connected reader is reinitialised and then
        /// restarted and reconnected. If the link is gone, the connector is shown again.
        /// </summary>
        private void ToolStripMenuItem_AutoScan_Click(object sender, EventArgs e)
        {
            StopBackgroundWorker();
            if (HaveConnectedReader)
            {
                StopBackgroundWorker();
                reader.SmartRead.Suspend();
                var cfg = new Stk9150Config(reader);
                cfg.ShowDialog();
            }
            if (HaveConnectedReader)
            {
                ConnectionInit();
                Restart_and_reconnectReader(true);
            }
            else
            {
                ShowNotConnectedStatus();
                SelectReader(false);
            }
        }

        private void ToolStripMenuItem_ReaderSettings_Click(object sender, EventArgs e)
        {
            StopBackgroundWorker();
            if (HaveConnectedReader)
            {
                StopBackgroundWorker();
                reader.SmartRead.Suspend();
                var cfg = new Sht9000Config(reader);
                cfg.ShowDialog();
            }
            if (HaveConnectedReader)
            {
                ConnectionInit();
                Restart_and_reconnectReader(true);
            }
            else
            {
                ShowNotConnectedStatus();
                SelectReader(false);
            }
        }

        /// <summary>
        /// The designer does not set CheckOnClick for this item, so the check mark is toggled here.
        /// Its state is read by SelectReader and saved on closing.
        /// </summary>
        private void ToolStripMenuItem_preferWebPage_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem_preferWebPage.Checked = !ToolStripMenuItem_preferWebPage.Checked;
        }

        /// <summary>
        /// Checks the part of the device name before the first '-' for either model number. For
        /// example, "X9154-2" gives "X9154", which contains "9154", so the result is true. A null
        /// name gives false.
        /// </summary>
        private bool IsReaderWithAutoScan(Device device)
        {
            if(device.Name != null)
            {
                string[] str = device.Name.Split(new char[] { '-' });
                if (str[0].Contains("9150") || str[0].Contains("9154")) return true;
            }
            return false;
        }
        /// <summary>
        /// For devices that match IsReaderWithAutoScan, a fixed request is sent before flashing. A
        /// null device is skipped.
        /// </summary>
        private void TurnOffAutoscan(Device selectedDevice)
        {
            /* Wake & Repeat deactivates Autoscan functionality/ required for STK9150 and 9154 */
            if (selectedDevice != null && IsReaderWithAutoScan(selectedDevice))
            {
                reader.StxEtxRequest("107455AAs"); //wg. repeat and wake/ STK9150 and STK9154
            }
        }
        /// <summary>
        /// Runs the flasher window modally over this form. A WPF Application is created first if
        /// there is none. Its explicit shutdown mode keeps it from ending when the flasher window
        /// closes. The flasher may return a different reader, which is adopted. If that reader is
        /// connected it is reinitialised; otherwise the connector is shown.
        /// </summary>
        private void ToolStripMenuItem_firmwareUpdate_Click(object sender, EventArgs e)
        {
            StopBackgroundWorker();
            if (HaveConnectedReader)
            {
                TurnOffAutoscan(selectedDevice);
                reader.SmartRead.Suspend();
            }

            if(System.Windows.Application.Current == null)
            {
                new System.Windows.Application();
                System.Windows.Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            }

            FlasherWindow flasher = new FlasherWindow();

            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(flasher);
            // Makes this form the owner of the flasher window, so the dialog stays in front of it.
            helper.Owner = this.Handle;

            flasher.Reader = reader;
            flasher.ShowDialog();
            reader = flasher.Reader;
            if (HaveConnectedReader)
            {
                reader.SmartRead.Resume();
                bgWorker.RunWorkerAsync();
                ConnectionInit();
            }
            else
            {
                SelectReader(false);
            }
        }

        private void ToolStripMenuItem_reconnect_Click(object sender, EventArgs e)
        {
            BtReconnect_Click(null, null);
        }

        /// <summary>
        /// Reads one UID per line and checks every line before sending anything. A line longer than
        /// 64 characters, or one that is not made only of hex digits (an empty line fails too),
        /// aborts the import. The reader then receives a fixed opening request, one request per UID
        /// with the UID appended, and a closing request.
        /// </summary>
        private void importBlacklistToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog fdlg = new OpenFileDialog();
            fdlg.Title = "Import Blacklist";
            if (fdlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    var blacklist = System.IO.File.ReadAllLines(fdlg.FileName);
                    
                    foreach (string UID in blacklist)
                    {
                        if (UID.Length > 64)
                        {
                            MessageBox.Show("The Length of at least UID is more than 64 characters.", "Error importing blacklist!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        if (!(Regex.IsMatch(UID, @"\A\b[0-9a-fA-F]+\b\Z")))
                        {
                            MessageBox.Show("At least one UID contains invalid characters", "Error importing blacklist!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    if (HaveConnectedReader)
                    {
                        StopBackgroundWorker();
                        reader.SmartRead.Suspend();
                        reader.StxEtxRequest("9101c");

                        foreach (string UID in blacklist)
                        {
                            reader.StxEtxRequest("9101a" + UID);
                        }
                        reader.StxEtxRequest("9101s");
                        reader.SmartRead.Resume();
                    }
                    else
                    {
                        MessageBox.Show("No reader connected", "Error importing blacklist!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    MessageBox.Show("Blacklist was successfully loaded into reader");
                    // The worker is restarted only after the success message, and only if the
                    // reader is still connected.
                    if (HaveConnectedReader) bgWorker.RunWorkerAsync();
                }
                catch (System.IO.FileNotFoundException)
                {
                    MessageBox.Show("File not found", "Error importing blacklist!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

        }

        /// <summary>
        /// Sends the same opening and closing requests as the import, with no UIDs between them,
        /// while the worker is stopped and SmartRead is suspended.
        /// </summary>
        private void clearBlacklistToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (HaveConnectedReader)
            {
                StopBackgroundWorker();
                reader.SmartRead.Suspend();
                reader.StxEtxRequest("9101c");
                reader.StxEtxRequest("9101s");
                reader.SmartRead.Resume();
                MessageBox.Show("Blacklist was successfully cleared");
                bgWorker.RunWorkerAsync();
            }
        }
    }
}
