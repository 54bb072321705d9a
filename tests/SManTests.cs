using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Quabera;
using SMan;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SMan's jobs through MainForm's own handlers, with the reader on the stand-in.
    /// </summary>
    [Collection("stand-in")]
    public class SManTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this list starts empty in
        /// every test; Answer appends each message box text in the order the boxes appear.
        /// </summary>
        private readonly List<string> _messages = new List<string>();

        /// <summary>
        /// Picks the stand-in in the connector once discovery lists it and presses Connect (or
        /// Terminal); message boxes are noted and confirmed.
        /// </summary>
        private bool Answer(Form form)
        {
            // Ui.Get yields null when the form has no ReaderList field, so a non-null list marks
            // the connector dialog; any other form falls through to the message box check.
            var list = Ui.Get<ListBox>(form, "ReaderList");
            if (list != null)
            {
                var standIn = list.Items.Cast<Device>().FirstOrDefault(d => IPAddress.Loopback.Equals(d.Address));
                // Returning false leaves the dialog open, and the timer offers it again on its
                // next 100 ms tick; this waits both for discovery to list the device and for the
                // button panel to be enabled.
                if (standIn == null || !Ui.Get<FlowLayoutPanel>(form, "flowLayoutPanel1").Enabled) return false;
                list.SelectedItem = standIn;
                Ui.Get<Button>(form, "ButtonConnect").PerformClick();
                return true;
            }
            // MessageText reads the private msgbox_text field, which only the application's
            // message box forms have.
            if (Ui.MessageText(form) != null)
            {
                _messages.Add(Ui.MessageText(form));
                // Yes is set on every message box, so questions are accepted and plain notices are
                // closed alike.
                form.DialogResult = DialogResult.Yes;
                return true;
            }
            // Other forms, such as file dialogs, are left for an answer that a test joins to this
            // one with ||.
            return false;
        }

        /// <summary>
        /// Starts SMan's window, which opens the connector, and waits until the terminal runs.
        /// </summary>
        private MainForm Connect(bool ansi = true)
        {
            var main = new MainForm();
            using (new Ui(form => Answer(form)))
            {
                // The ANSI preference is set before Show, so it already holds when the window
                // opens its connection.
                Ui.Get<ToolStripMenuItem>(main, "ToolStripMenuItem_preferANSITerminal").Checked = ansi;
                main.Show();
                // A condition that never holds makes WaitFor pump messages for the full second,
                // giving the timer time to answer the connector; once the Ui is disposed, later
                // dialogs go unanswered unless a test opens its own scope.
                Ui.WaitFor(() => false, 1);
            }
            return main;
        }

        private static PoorTextBox Terminal(MainForm main)
        {
            return Ui.Get<PoorTextBox>(main, "richTextBox1");
        }

        private static void Close(MainForm main)
        {
            // The connection is closed first, so the reader ends before the window is hidden and
            // disposed.
            Ui.Call(main, "ConnectionClose", false);
            main.Hide();
            main.Dispose();
        }

        [Fact]
        public void ConnectorOpensTheReaderFoundByDiscoveryWithoutOfferingAWebPage()
        {
            MainForm main = Connect(ansi: false);
            Assert.True(main.reader.IsConnected);
            // The status text is built from the device name and version that the loopback device
            // reports.
            Assert.Equal("connected to: SIR5000 (v1.02)", Ui.Get<ToolStripStatusLabel>(main, "SL1").Text);
            // No message box appeared while connecting, so nothing was offered, such as a web
            // page.
            Assert.Empty(_messages);
            Close(main);
        }

        [Fact]
        public void TerminalShowsTheMenuInColourAndSendsKeysAndPaste()
        {
            MainForm main = Connect();
            PoorTextBox box = Terminal(main);
            // The menu arrives asynchronously, so WaitFor polls for up to its default 10 seconds.
            Ui.Call(main, "BtMenu_Click", null, EventArgs.Empty);
            Assert.True(Ui.WaitFor(() => box.Text.Contains("[Q] Exit & Save")));
            // Selecting the three characters of "[Q]" lets SelectionColor report the colour they
            // were drawn in.
            box.Select(box.Text.IndexOf("[Q]"), 3);
            Assert.Equal(Color.Red, box.SelectionColor);

            // The key handler is called directly with the box as sender; the device's reply "Key
            // '1'" shows the key was sent.
            Ui.Call(main, "RichTextBox1_KeyPress", box, new KeyPressEventArgs('1'));
            Assert.True(Ui.WaitFor(() => box.Text.Contains("Key '1'")));
            Clipboard.SetText("7");
            // Paste sends the clipboard text as keys, so "7" comes back as "Key '7'".
            Ui.Call(main, "ToolStripMenuItem_Paste_Click", null, EventArgs.Empty);
            Assert.True(Ui.WaitFor(() => box.Text.Contains("Key '7'")));

            var echo = new KeyPressEventArgs('2');
            Ui.Get<ToolStripMenuItem>(main, "ToolStripMenuItem_localEcho").Checked = true;
            Ui.Call(main, "RichTextBox1_KeyPress", box, echo);
            // With local echo on, the handler leaves Handled false, so the box itself also takes
            // the typed key.
            Assert.False(echo.Handled);

            Ui.Call(main, "BtClearDisplay_Click", null, EventArgs.Empty);
            Assert.Equal("", box.Text);
            Close(main);
        }

        [Fact]
        public void EscapeSequencesEndAtTheirFinalByte()
        {
            var main = new MainForm();
            // HandleESCseq returns the text after the sequence: ESC[K ends at K and ESC[1;1H at H,
            // their ANSI final bytes.
            Assert.Equal("ab", Ui.Call(main, "HandleESCseq", "\u001b[Kab"));
            Assert.Equal("ab", Ui.Call(main, "HandleESCseq", "\u001b[1;1Hab"));
            // A sequence with no final byte yet returns empty text.
            Assert.Equal("", Ui.Call(main, "HandleESCseq", "\u001b[12"));
            // SGR parameters 1;31 select red, which is kept in the private txtcolor field while
            // the following text is returned.
            Assert.Equal("red", Ui.Call(main, "HandleESCseq", "\u001b[1;31mred"));
            Assert.Equal(Color.Red, Ui.Get<Color>(main, "txtcolor"));
            main.Dispose();
        }

        [Fact]
        public void HtmlViewTakesALineWithoutLineBreak()
        {
            var browser = new ExtWebBrowser();
            // A line without a line break yields an empty string.
            Assert.Equal("", browser.AppendLinewLinks("x", Color.Black, Color.White, FontStyle.Regular));
            browser.Dispose();
        }

        [Fact]
        public void TextReceivedIsShownOnceWhenTheLinkDrops()
        {
            MainForm main = Connect();
            PoorTextBox box = Terminal(main);
            Ui.Call(main, "SendCTRLX");
            Assert.True(Ui.WaitFor(() => box.Text.Contains("Exit & Save")));
            // Closing the reader under the form drops the link while the terminal is running.
            main.reader.Close();
            Ui.WaitFor(() => false, 1);
            // Splitting on the phrase and subtracting one counts its occurrences: one occurrence
            // gives two parts, so the answer is 1 and the received text was not shown twice.
            Assert.Equal(1, box.Text.Split(new[] { "Exit & Save" }, StringSplitOptions.None).Length - 1);
            Close(main);
        }

        [Fact]
        public void DisconnectReconnectDiscoverAndRestart()
        {
            MainForm main = Connect();
            Ui.Call(main, "BtDisconnect_Click", null, EventArgs.Empty);
            // Disconnect clears the reader field itself, not just the connection.
            Assert.Null(main.reader);
            Assert.Equal("not connected", Ui.Get<ToolStripStatusLabel>(main, "SL1").Text);

            using (new Ui(form => Answer(form)))
            {
                // Reconnect opens the connector again, which Answer handles inside this scope.
                Ui.Call(main, "BtReconnect_Click", null, EventArgs.Empty);
                Assert.True(main.reader.IsConnected);
                Ui.Call(main, "BtDiscover_Click", null, EventArgs.Empty);
                Assert.True(main.reader.IsConnected);
                Assert.True(Ui.Get<ToolStripMenuItem>(main, "ToolStripMenuItem_restart").Enabled);
                Ui.Call(main, "ToolStripMenuItem_restart_Click", null, EventArgs.Empty);
            }
            Assert.Null(main.reader);
            // The restart notice ends with a trailing space and CRLF, and the reader is left null
            // afterwards.
            Assert.Contains("Device restarted. Please reconnect \r\n", _messages);
            main.Dispose();
        }

        [Fact]
        public void WorkerStopsEachTimeItIsAskedTo()
        {
            MainForm main = Connect();
            var worker = Ui.Get<System.ComponentModel.BackgroundWorker>(main, "bgWorker");
            Ui.Call(main, "StopBackgroundWorker");
            // IsBusy is polled because a BackgroundWorker run ends asynchronously after a stop
            // request.
            Assert.True(Ui.WaitFor(() => !worker.IsBusy));
            worker.RunWorkerAsync();
            // a new run is not taken as ended until it ends
            Assert.True(Ui.WaitFor(() => !Ui.Get<bool>(main, "bgWorkerWillTerminate")));
            Close(main);
        }

        [Fact]
        public void SmartReadConfigurationsListPrintExportAndImport()
        {
            MainForm main = Connect();
            // A fresh folder named by a GUID keeps this test's files apart from others in the temp
            // path.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string printed = Path.Combine(dir, "menu.txt"), exported = Path.Combine(dir, "config.srp");
            using (new Ui(form => Answer(form)))
                Ui.Call(main, "ToolStripMenuItem_getSMARTReadConfigurations_Click", null, EventArgs.Empty);
            Assert.Contains("Available SMART Read Configurations: \r\n  -  Default\r\n\r\n", _messages);

            // ChooseFile is tried first, so file dialogs receive the path and message boxes fall
            // through to Answer.
            using (new Ui(form => Ui.ChooseFile(form, printed) || Answer(form)))
                Ui.Call(main, "ToolStripMenuItem_printSMARTReadConfiguration_Click", null, EventArgs.Empty);
            string menu = File.ReadAllText(printed);
            Assert.Contains("[2] Buzzer", menu);
            // The printed file holds the device menu text together with the device's key replies.
            Assert.Contains("Key '3'", menu);

            using (new Ui(form => Ui.ChooseFile(form, exported) || Answer(form)))
                Ui.Call(main, "ToolStripMenuItem_exportSMARTReadConfiguration_Click", null, EventArgs.Empty);
            string[] profile = File.ReadAllLines(exported);
            Assert.Equal("SmartProfile", profile[0]);
            Assert.Equal("Data: S_NAME=\"Default\";S_DEV_NAME=SIR5000", profile[5]);
            // Substring(6) skips the six characters "Data: ", and the checksum of the remaining
            // text is written as four uppercase hex digits on the line after the data.
            Assert.Equal("CRC: " + FenveLix.ImExport.ComputeChecksum(FenveLix.ImExport.StringToBytes(profile[5].Substring(6))).ToString("X4"), profile[6]);

            using (new Ui(form => Ui.ChooseFile(form, exported) || Answer(form)))
                Ui.Call(main, "ToolStripMenuItem_importSMARTReadConfiguration_Click", null, EventArgs.Empty);
            Assert.Contains("New configuration loaded to device", _messages);
            Assert.True(main.reader.IsConnected);
            Close(main);
        }

        [Fact]
        public void InterfaceReaderAndAutoScanSettingsComeBackConnected()
        {
            MainForm main = Connect();
            var shown = new List<string>();
            // The timer can offer a dialog again before it has closed; HashSet.Add returns false
            // for a form already seen, so its button is pressed only once.
            var answered = new HashSet<Form>();
            using (new Ui(form =>
            {
                if (form is InterfaceForm || form is SettingsDialog)
                {
                    if (!answered.Add(form)) return false;
                    // The interface form is recorded by its IP text, settings dialogs by their
                    // caption.
                    shown.Add(form is InterfaceForm ? Ui.Get<TextBox>(form, "IPTextBox").Text : form.Text);
                    (form is InterfaceForm ? Ui.Get<Button>(form, "OkButton") : (IButtonControl)form.AcceptButton).PerformClick();
                    return true;
                }
                return Answer(form);
            }))
            {
                Ui.Call(main, "ToolStripMenuItem_interfaceSettings_Click", null, EventArgs.Empty);
                Assert.True(main.reader.IsConnected);
                Ui.Call(main, "ToolStripMenuItem_ReaderSettings_Click", null, EventArgs.Empty);
                Ui.Call(main, "ToolStripMenuItem_AutoScan_Click", null, EventArgs.Empty);
            }
            Assert.Equal(new[] { "192.168.1.50", "Reader Settings", "AutoScan Settings" }, shown);
            Assert.True(main.reader.IsConnected);
            Close(main);
        }

        [Fact]
        public void InfoShowsTheDeviceRows()
        {
            MainForm main = Connect();
            var rows = new List<string>();
            using (new Ui(form =>
            {
                if (!(form is InfoForm)) return false;
                // Each row is recorded as name=value, taking the value from the second column.
                rows.AddRange(form.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text));
                // Closing the info form ends its modal loop, so the handler returns.
                form.Close();
                return true;
            }))
            {
                Ui.Call(main, "ToolStripMenuItem_getDeviceInfo_Click", null, EventArgs.Empty);
            }
            Assert.Contains("Serial No=42", rows);
            Assert.Contains("Main Firmware Version=1.2.16", rows);
            Close(main);
        }

        [Fact]
        public void BlacklistIsImportedAndClearedWhileTheTerminalRuns()
        {
            MainForm main = Connect();
            string list = Path.GetTempFileName();
            File.WriteAllLines(list, new[] { "E2003412B802011630001234", "E2003412B802011630005678" });
            var worker = Ui.Get<System.ComponentModel.BackgroundWorker>(main, "bgWorker");
            var terminalReadsDuringRequests = new List<bool>();
            using (new Ui(form =>
            {
                // Records whether the terminal worker was running each time a message box
                // appeared.
                if (Ui.MessageText(form) != null) terminalReadsDuringRequests.Add(worker.IsBusy);
                return Ui.ChooseFile(form, list) || Answer(form);
            }))
            {
                Ui.Call(main, "importBlacklistToolStripMenuItem_Click", null, EventArgs.Empty);
                Ui.WaitFor(() => false, 1);
                Ui.Call(main, "clearBlacklistToolStripMenuItem_Click", null, EventArgs.Empty);
                // A UID with characters that are not hexadecimal is rejected before anything is
                // sent.
                File.WriteAllLines(list, new[] { "E200-not-hex" });
                Ui.Call(main, "importBlacklistToolStripMenuItem_Click", null, EventArgs.Empty);
            }
            Assert.Equal(new[] { "Blacklist was successfully loaded into reader", "Blacklist was successfully cleared", "At least one UID contains invalid characters" }, _messages);
            // The first two boxes report successful requests, and the worker was not running at
            // either point.
            Assert.Equal(new[] { false, false }, terminalReadsDuringRequests.Take(2));
            // The terminal worker runs again after the requests.
            Assert.True(Ui.WaitFor(() => worker.IsBusy));
            Close(main);
        }

        [Fact]
        public void OptionsAndWindowPlaceAreKept()
        {
            var main = new MainForm();
            main.Location = new Point(123, 45);
            main.Size = new Size(700, 500);
            Ui.Get<ToolStripMenuItem>(main, "ToolStripMenuItem_preferANSITerminal").Checked = true;
            Ui.Call(main, "ToolStripMenuItem_preferWebPage_Click", null, EventArgs.Empty);
            // Location, size and both options are stored, and a new form reads them back with
            // Settings_load.
            Ui.Call(main, "Settings_save");
            main.Dispose();

            var again = new MainForm();
            Ui.Call(again, "Settings_load");
            Assert.Equal(new Point(123, 45), again.Location);
            Assert.Equal(new Size(700, 500), again.Size);
            Assert.True(Ui.Get<ToolStripMenuItem>(again, "ToolStripMenuItem_preferANSITerminal").Checked);
            Assert.True(Ui.Get<ToolStripMenuItem>(again, "ToolStripMenuItem_preferWebPage").Checked);
            // A second click and save follow the checks, so the stored settings change again
            // before the form is disposed.
            Ui.Call(again, "ToolStripMenuItem_preferWebPage_Click", null, EventArgs.Empty);
            Ui.Call(again, "Settings_save");
            again.Dispose();
        }

        [Fact]
        public void ClearLogfileAndAbout()
        {
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "quabera.dll.log");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            File.WriteAllText(log, "");
            var main = new MainForm();
            // The private static _log field is replaced with this test's writer, so the clear
            // handler acts on this file.
            var logField = typeof(MainForm).GetField("_log", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            var writer = new LogWriter(new Device { Port = "sman" });
            try
            {
                logField.SetValue(null, writer);
                writer.Write("something");
                Ui.Call(main, "ToolStripMenuItem_clearLogfile_Click", null, EventArgs.Empty);
                writer.Close();
                Assert.DoesNotContain("something", File.ReadAllText(log));
            }
            finally
            {
                writer.Close();
                File.Delete(log);
                // The static field is reset to null, so no later test in the process uses this
                // closed writer.
                logField.SetValue(null, null);
            }

            using (new Ui(form => Answer(form)))
                Ui.Call(main, "ToolStripMenuItem_about_Click", null, EventArgs.Empty);
            // Single requires that About showed exactly one message box.
            Assert.StartsWith("SMan\r\nVersion: ", _messages.Single());
            main.Dispose();
        }
    }
}
