/*
 * Moves data between the application and files chosen in file dialogs: one text column of a
 * DataGridView to and from a text file, and a reader's SmartRead configuration to and from disk.
 * For devices that support Fn_GetConfigB, the configuration is a seven-line profile whose data
 * line is protected by a checksum from ComputeChecksum. Other devices use ini text for a section
 * the user picks. printSmartReadConfig walks the reader's text menu over the raw link:
 * getSmartReadMenuKeys finds the keys and getSmartReadMenuEntry reads each page up to the prompt.
 * Errors are shown in message boxes and are not thrown to the caller.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Quabera;

namespace FenveLix
{
    public static class ImExport
    {
        /// <summary>
        /// Writes the grid to a file chosen by the user, one line per exported row, encoded as
        /// UTF-8 with no byte order mark. Cancelling the dialog writes nothing.
        /// </summary>
        public static void exportToCSV(DataGridView dataGridView1)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "txt files (*.txt)|*.txt|csv files (*.csv)|*.csv|All files (*.*)|*.*";
            // FilterIndex is one-based, so 2 preselects the csv entry.
            sfd.FilterIndex = 2;
            sfd.RestoreDirectory = true;

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Stream myStream;
                    if ((myStream = sfd.OpenFile()) != null)
                    {
                        StringBuilder sb = new StringBuilder();

                        //iterating, rows and columns
                        foreach (DataGridViewRow dr in dataGridView1.Rows)
                        {
                            // Only rows with a value in column 0 are exported, and only column 1
                            // is written, so the row numbers are dropped. An empty column 1 gives
                            // an empty line.
                            if (dr.Cells[0].Value != null)
                                sb.AppendLine(dr.Cells[1].Value?.ToString());
                        }
                        // The using block disposes the stream even if Write throws, and the catch
                        // below then reports the failure.
                        using (myStream)
                        {
                            //TRANSFORM THE STRING INTO A BYTE
                            Byte[] info = System.Text.Encoding.UTF8.GetBytes(sb.ToString());

                            //SAVE THE FILE
                            myStream.Write(info, 0, info.Length);
                            myStream.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: Could not save file to disk. Original error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Replaces the grid contents with the lines of a chosen file, one row per line. Column 0
        /// holds a running number from 1 and column 1 holds the raw line text, so a file written by
        /// exportToCSV reads back with fresh numbers.
        /// </summary>
        public static void importFromCSV(DataGridView dataGridView1)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "txt files (*.txt)|*.txt|csv files (*.csv)|*.csv|All files (*.*)|*.*";
            ofd.FilterIndex = 2;
            ofd.RestoreDirectory = true;
            string lines = "";

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                if (ofd.FileName != "")
                {
                    try
                    {
                        // The grid is cleared before the file is read, so a file that fails to
                        // open still leaves the grid empty.
                        dataGridView1.Rows.Clear();
                        int nr = 1;
                        StreamReader sr = new StreamReader(ofd.FileName);
                        while ((lines = sr.ReadLine()) != null)
                        {
                            // For each line every row is rescanned. Once any row holds exactly the
                            // string "r" in column 1, no later line is added, though reading goes
                            // on to the end of the file. Example: lines "a", "r", "b" give rows 1
                            // "a" and 2 "r" only.
                            bool foundR = false;
                            foreach (DataGridViewRow dRow in dataGridView1.Rows)
                                if (dRow.Cells[1].Value != null)
                                    if (dRow.Cells[1].Value.Equals("r"))
                                        foundR = true;
                            if (!foundR) dataGridView1.Rows.Add(new object[] { nr++, lines});

                        }
                        sr.Close();
                        // After loading, focus goes to column 1 of the last row in the grid.
                        dataGridView1.CurrentCell = dataGridView1[1, dataGridView1.RowCount - 1];
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error: Could not open file from disk. Original error: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the reader in a DeviceUtil with the given status label and progress bar, then runs
        /// the export on it.
        /// </summary>
        public static void exportSmartReadConfig(Reader reader, ToolStripLabel StatusLabelAktion, ToolStripProgressBar ProgressBar1)
        {
            DeviceUtil d = new DeviceUtil(reader, null, StatusLabelAktion, ProgressBar1);
            exportSmartReadConfig(d);
        }
        /// <summary>
        /// Saves the device's SmartRead configuration to a file picked by the user. Returns without
        /// writing if the user cancels either the section choice or the save dialog.
        /// </summary>
        public static void exportSmartReadConfig(DeviceUtil _device)
        {
            // Set filter options and filter index.
            string type = "";
            SaveFileDialog sfd = new SaveFileDialog();
            // Function 0x1068 selects the .srp checksummed profile format. Other devices use plain
            // ini text.
            if (_device.SupportsFunction(Supports.Fn_GetConfigB))
                sfd.Filter = "SmartRead configuration files (*.srp)|*.srp|All files (*.*)|*.*";
            else
            {
                sfd.Filter = "SmartRead configuration files (*.ini)|*.ini|All files (*.*)|*.*";
                // Other devices export a chosen ini section. The returned type also becomes the
                // default file name.
                type = _device.MessageBoxSelectSmartReadConig();
                if (type == "") return;     // user discarded selection of parameters
                sfd.FileName = type;    // Give a reasonable standard name  
            }
            sfd.FilterIndex = 1;
            sfd.RestoreDirectory = true;

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                if (sfd.FileName != "")
                {
                    try
                    {
                        // The profile is seven lines: a fixed marker, a format version, the page
                        // header type, the device name, the firmware version, the data and the
                        // CRC. importSmartReadConfig relies on the data line being the sixth line
                        // (index 5) with the prefix "Data: ".
                        if (_device.SupportsFunction(Supports.Fn_GetConfigB))
                        {
                            string spData = _device.getSmartReadConfig("");
                            string Name = _device.Name();
                            string Version = _device.Version();
                            string[] Header = _device.getPageHeader();
                            spData = _device.getSmartReadConfig("");
                            byte[] byteArray = StringToBytes(spData);
                            // The checksum covers only the ASCII bytes of the data string and is
                            // written as four uppercase hex digits. An empty data string gives
                            // "FFFE".
                            string Checksum = ComputeChecksum(byteArray).ToString("X4");
                            StreamWriter swrite = new StreamWriter(sfd.FileName);
                            swrite.WriteLine("SmartProfile");
                            swrite.WriteLine("Version: 1");
                            swrite.WriteLine("Type: " + Header[0]);
                            swrite.WriteLine("Name: " + Name);
                            swrite.WriteLine("Firmware: " + Version);
                            swrite.WriteLine("Data: " + spData);
                            swrite.WriteLine("CRC: " + Checksum);
                            swrite.Close();
                        }
                        else
                        {
                            // Reads only the section chosen above and writes it as it is, with no
                            // header or checksum.
                            string spConfToWrite = _device.getSmartReadConfig(type);
                            StreamWriter swrite = new StreamWriter(sfd.FileName);
                            swrite.Write(spConfToWrite);
                            swrite.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error: Could not save file to disk. Original error: " + ex.Message);
                    }
                }
            }
        }


        /// <summary>
        /// Dumps every page of the reader's text menu into a text file while an info box with a
        /// progress bar is shown. The top menu comes first, then the page for each menu key, each
        /// page followed by a separator line.
        /// </summary>
        public static void printSmartReadConfig(Reader _reader)
        {
            // Set filter options and filter index.
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "text files (*.txt)|*.txt|All files (*.*)|*.*";
            sfd.FileName = "SmartConfig";
            sfd.FilterIndex = 1;
            sfd.RestoreDirectory = true;
            


            if (sfd.ShowDialog() == DialogResult.OK)
            {
                // The info box is shown before the file is opened and closed after both catch
                // blocks, so it also closes after a failure.
                STTMessageBox msgBox = STTMessageBox.ShowInfo("Reading configuration\n\rPlease wait", "", "Info", MessageBoxIcon.Asterisk, System.Windows.Forms.FormStartPosition.CenterScreen, true, null);
                StreamWriter swrite = null;
                if (sfd.FileName != "")
                {
                    try
                    {
                        swrite = new StreamWriter(sfd.FileName);
                        string spConf = "";
                        // The reply to the single byte 24 is taken as the top-level menu and
                        // parsed for the keys to visit.
                        spConf = getSmartReadMenuEntry(_reader, ""+(char)24);
				    	swrite.WriteLine(spConf);
                        List<string> SmartReadMenuItems = new List<string>();
				    	SmartReadMenuItems = getSmartReadMenuKeys(spConf);
                        // The progress maximum counts every key, including a Q key that is
                        // skipped, so the bar can end one step short of full.
                        msgBox.progressBar1.Maximum = SmartReadMenuItems.Count;
                        msgBox.progressBar1.Value = 0;
                        swrite.WriteLine("====================================================================");
                        foreach (string kommando in SmartReadMenuItems)
                        {
                            // Keys Q and q are both skipped, so neither is dumped as a page.
                            if (kommando.ToUpper() == "Q")
                                continue;
                            spConf = getSmartReadMenuEntry(_reader, kommando);
                            // After each page, "q" is sent and its reply is read and dropped. This
                            // keeps that reply out of the next page's text, and the next key is
                            // sent from whatever state that reply leaves the menu in.
                            string dummy = getSmartReadMenuEntry(_reader, "q");
                            swrite.WriteLine(spConf);
                            swrite.WriteLine("==================================================================");
                            msgBox.progressBar1.Value++;
                        }
                        swrite.Close(); 
                    }
                    catch (IOException ex)
                    {
                        MessageBox.Show("Error: Could not save file to disk. Original error: " + ex.Message,
                                       "Error", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error: Could not save configuration.\r\nOriginal error: " + ex.Message,
                                        "Error", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    msgBox.Close();       
                    // A second Close after a successful run has no effect. This call matters when
                    // an exception skipped the Close inside the try.
                    if (swrite != null) swrite.Close();
                }
            }
        }

        /// <summary>
        /// Takes the character right after '[' on each menu line that starts with '['. Example:
        /// lines "[1] Setup" and "[q] Quit" give "1" and "q". Lines are split on '\n' only, and a
        /// trailing '\r' does not matter because only one character is taken.
        /// </summary>
        private static List<string> getSmartReadMenuKeys(string _menu)
        {
            List<string> Keys = new List<string>();

            string[] smartMenu = _menu.Split('\n');
            foreach (string spLine in smartMenu)
            {
                if (spLine.StartsWith("["))
                {
                    Keys.Add(spLine.Substring(1, 1));
                }

            }

            return Keys;
        }
        /// <summary>
        /// Sends the first character of the key as one raw byte, then polls ReadExisting until the
        /// collected text contains the prompt "\r\n&gt;". If ten seconds pass first, it throws.
        /// </summary>
        private static string getSmartReadMenuEntry(Reader _reader, string _key)
        {
            string spMenu = "";

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            _reader.TransmitRaw((byte)_key.ToCharArray()[0]);
            while (true)                                                // wenn noch Daten da sind -> auslesener
            {
                string spBuffer = _reader.ReadExisting();               

                spMenu += spBuffer;
                // The prompt check runs on the whole text collected so far, so a prompt split
                // across two reads is still found.
                if (spMenu.Contains("\r\n>")) { break; }
                if ( sw.ElapsedMilliseconds > 10000 )
                    throw new Exception("Error reading Menu entry\r\nTimeout receiving menu ");
            }
            // One more read picks up anything that arrived with or just after the prompt.
            spMenu += _reader.ReadExisting();
            spMenu = spMenu.Replace("\x001b[2J", "");           // delete clr screen from menu
            sw.Stop();

            return spMenu;
        }



    /// <summary>
    /// Same wrapper as the export overload: builds a DeviceUtil from the reader and the status
    /// controls, then imports through it.
    /// </summary>
    public static void importSmartReadConfig(Reader reader, ToolStripLabel StatusLabelAktion, ToolStripProgressBar ProgressBar1)
        {
            DeviceUtil d = new DeviceUtil(reader, null, StatusLabelAktion, ProgressBar1);
            importSmartReadConfig(d);
        }
        /// <summary>
        /// Loads a configuration file chosen by the user and, after a yes/no confirmation, sends it
        /// to the device. The expected file format follows from the same Fn_GetConfigB check the
        /// export uses.
        /// </summary>
        public static void importSmartReadConfig(DeviceUtil _device)
        {
            // Set filter options and filter index.
            OpenFileDialog ofd = new OpenFileDialog();
            if (_device.SupportsFunction(Supports.Fn_GetConfigB))
                ofd.Filter = "SmardRead configuration files (*.srp)|*.srp|All files (*.*)|*.*";
            else
                 ofd.Filter = "SmardRead configuration files (*.ini)|*.ini|All files (*.*)|*.*";
            ofd.FilterIndex = 1;
            ofd.RestoreDirectory = true;
            string lines = "";
            List<string> file = new List<string>();
            string ErrorMsg = "Import SMART Read Configuration";

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                if (ofd.FileName != "")
                {
                    try
                    {
                        // ErrorMsg is reset before each stage, so the catch block names the stage
                        // that failed: reading the file or sending it.
                        ErrorMsg = "Could not open file from disk. \r\nDetails: ";
                        StreamReader sr = new StreamReader(ofd.FileName);
                        while ((lines = sr.ReadLine()) != null)
                        {
                            file.Add(lines);
                        }
                        sr.Close();
                        ErrorMsg = "Can not send configuration to devic! \r\nDetails: ";
                        if (_device.SupportsFunction(Supports.Fn_GetConfigB))
                        {
                            // A profile needs at least six lines. A shorter file throws on this
                            // index and is reported through the catch with the send-stage message.
                            if (file[5].Contains("Data:"))
                            {
                                // The first five profile lines are shown unchanged so the user can
                                // check them before importing.
                                DialogResult res = MessageBox.Show(file[0] + "\r\n" + file[1] + "\r\n" + file[2] + "\r\n" + file[3] + "\r\n" + file[4] + "\r\n\r\nwill be imported to Reader\r\nDo you want to continue ?", "Import SmardRead configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                // Substring(6) drops the "Data: " prefix written by
                                // exportSmartReadConfig and sends only the data.
                                if (res == DialogResult.Yes)
                                    if (_device.setSmartReadConfig(file[5].Substring(6)))
                                        MessageBox.Show("New configuration loaded to device", "Success");
                                    else
                                        MessageBox.Show("Error: no valid configuration file", "Error");
                            }
                            else
                                MessageBox.Show( "Error: no valid configuration file", "Error");
                        }
                        else
                        {
                            // For ini files, the device name is the text after the first '=' on
                            // the first line containing S_DEV_NAME. A file without such a line
                            // throws here and ends in the catch.
                            string deviceName = file.Find(item => (item.Contains("S_DEV_NAME")));
                            deviceName = deviceName.Substring(deviceName.IndexOf("=") + 1);
                            string mySmartconfName = file.Find(item => (item.Contains("S_NAME")));
                            // Without an S_NAME entry, an [ID] section with S_NAME="SmartRead" is
                            // appended to the lines that get sent. The name shown to the user then
                            // keeps its quotes.
                            if (mySmartconfName == null)
                            {
                                mySmartconfName = "S_NAME=\"SmartRead\"";
                                file.Add("[ID]");
                                file.Add( mySmartconfName);
                            }
                            mySmartconfName = mySmartconfName.Substring(mySmartconfName.IndexOf("=") + 1);
                            DialogResult res = MessageBox.Show("Configuration name: " + mySmartconfName + "\r\nDevice: " + deviceName + "\r\n\r\nwill be imported to Reader\r\nDo you want to continue ?", "Import SmardRead configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            if (res == DialogResult.Yes)
                            {
                                // The whole line list goes to the device, including any appended
                                // [ID] section.
                                if (_device.setSmartReadConfig(file))
                                    MessageBox.Show("New configuration loaded to device", "Success");
                                else
                                    MessageBox.Show("Error: no valid configuration file", "Error");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ErrorMsg + ex.Message, "Error");
                    }
                }
            }
        }

        /// <summary>
        /// Reads two hex digits per byte. Example: "0AFF" gives {0x0A, 0xFF}. With an odd length
        /// the last digit is ignored, and a pair that is not hex throws FormatException.
        /// </summary>
        public static byte[] HexToBytes(string input)
        {
            byte[] barray = new byte[input.Length / 2];
            for (int i = 0; i < barray.Length; i++)
            {
                barray[i] = Convert.ToByte(input.Substring(2 * i, 2), 16);
            }
            return barray;
        }

        /// <summary>
        /// Same decoding as HexToBytes, but each byte becomes a char with that code, so "41" gives
        /// 'A'.
        /// </summary>
        public static char[] HexToChar(string input)
        {
            char[] barray = new char[input.Length / 2];
            for (int i = 0; i < barray.Length; i++)
            {
                barray[i] = (char)Convert.ToByte(input.Substring(2 * i, 2), 16);
            }
            return barray;
        }

        /// <summary>
        /// Characters outside ASCII become '?' in the result, so the checksum covers them as '?'.
        /// </summary>
        public static byte[] StringToBytes(string input)
        {
            byte[] barray = System.Text.Encoding.ASCII.GetBytes(input);
            return barray;
        }

        /// <summary>
        /// Computes a 16-bit CRC bit by bit, least significant bit first, using the reflected
        /// polynomial 0x8408 and start value 0xFFFE, with no final inversion. Each input byte is
        /// XORed into the low byte. An empty array returns 0xFFFE.
        /// </summary>
        public static ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0xFFFE;
            for (int i = 0; i < bytes.Length; i++)
            {
                crc ^= bytes[i];
                for (byte j = 0; j < 8; j++)
                {
                    if ((crc & 0x0001) != 0)
                    {
                        crc = (ushort)((crc >> 1) ^ 0x8408);
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }
            return crc;
        }
    }
}
