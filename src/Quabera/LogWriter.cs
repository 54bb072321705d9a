/*
 * Writes a timestamped, indentable text log of transmitted and received commands to a file on the
 * desktop. Logging happens only when the default log file already exists; otherwise every write
 * goes to StreamWriter.Null. If the existing file cannot be opened, OpenAlternativeFile picks a
 * name built from the device's address or port, or else a numbered name. IsSuitedFor later reports
 * whether a device-specific file matches a given device.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace Quabera
{
    public class LogWriter
    {
        private const string BASE_FILENAME = "quabera.dll";
        private const string EXTENSION = ".log";
        /// <summary>
        /// The file name is "quabera.dll.log" on the desktop.
        /// </summary>
        private const string DEFAULT_FILENAME = BASE_FILENAME + EXTENSION;
        private StreamWriter _streamwriter;
        private DateTime _lasttx;
        private int _indent;
        private string fn;
        private readonly Device device;
        /// <summary>
        /// True only when a real file was opened; false when output is discarded.
        /// </summary>
        public bool isopen = false;
        private bool haveDeviceSpecificFile = false;
        
        public LogWriter(Device device)
        {
            this.device = device;
            this.fn = BuildFilePath(DEFAULT_FILENAME);
            this.Open(true);
        }

        private string BuildFilePath(string fileName)
        {
            var docFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            char seperator = Path.DirectorySeparatorChar;
            return docFolder + seperator + fileName;
        }

        private void Open(bool append)
        {
            // The file is never created here, so a missing file turns logging off until the file
            // is created by other means.
            if (File.Exists(fn))
            {
                try
                {
                    this._streamwriter = new StreamWriter(fn, append);
                }
                catch (IOException)
                {
                    // An IOException on the default file switches fn to an alternative file, which
                    // Clear and later writes keep using.
                    _streamwriter = OpenAlternativeFile(append);
                }
                this.isopen = true;
            }
            else
            {
                this._streamwriter = StreamWriter.Null;
                this.isopen = false;
            }
            this._streamwriter.AutoFlush = true;
            this._indent = 0;
            // The start line is written even to StreamWriter.Null, where it is discarded.
            this.Write(Util.GetLibraryInfo() + " Log started.");
            this._lasttx = DateTime.Now;
        }

        private StreamWriter OpenAlternativeFile(bool append)
        {
            StreamWriter streamWriter;
            // Address wins over Port; with no device, or neither value set, the numbered names are
            // tried instead.
            string deviceAddrStr = GetDeviceAddrStr();
            if (deviceAddrStr != null)
            {
                fn = BuildFilePath(ComposeFileName(deviceAddrStr));
                streamWriter = new StreamWriter(fn, append);
                // Marks the log as bound to this device, which IsSuitedFor checks.
                haveDeviceSpecificFile = true;
            }
            else
            {
                int i = 1;
                // Tries "quabera.dll_1.log", then _2 and so on until one opens; it keeps going as
                // long as every open fails with an IOException.
                while (true)
                {
                    try
                    {
                        fn = BuildFilePath(ComposeFileName(i.ToString()));
                        streamWriter = new StreamWriter(fn, append);
                        break;
                    }
                    catch (IOException)
                    {
                        i++;
                    }
                }
            }
            return streamWriter;
        }

        private string GetDeviceAddrStr()
        {
            if (device != null)
            {
                if (device.Address != null)
                {
                    return device.Address.ToString();
                }
                if (device.Port != null)
                {
                    return device.Port;
                }
            }
            return null;
        }

        private string ComposeFileName(string suffix)
        {
            return BASE_FILENAME + "_" + suffix + EXTENSION;
        }

        /// <summary>
        /// Closes the log file
        /// </summary>
        public void Close()
        {
            this._streamwriter.Close();
        }

        public void Indent()
        {
            this._indent++;
        }
        /// <summary>
        /// Each level adds two spaces before the message in Write; Unindent stops at zero, so extra
        /// calls have no effect.
        /// </summary>
        public void Unindent()
        {
            if (this._indent > 0)
            {
                this._indent--;
            }
        }

        /// <summary>
        /// Clears log file
        /// </summary>
        public void Clear()
        {
            this.Close();
            // Reopening with append false truncates the current file, which may be the alternative
            // one now held in fn.
            this.Open(false);
        }

        public void Write(string s)
        {
            // The round-trip format "o" gives ISO 8601 timestamps with fractional seconds.
            this._streamwriter.WriteLine(DateTime.Now.ToString("o") + " " + new string(' ', 2 * this._indent) + s);
        }

        public void Write(string description, string data)
        {
            var sb = new StringBuilder();
            // Each character becomes its ASCII byte in two hex digits, space separated, so "AB"
            // logs as "(41 42)". Characters outside ASCII come out as 3F, the encoding's question
            // mark.
            byte[] bytes = Encoding.ASCII.GetBytes(data);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("X2") + " ");
            }
            Write(description + " (" + sb.ToString().TrimEnd() + ")");
        }

        /// <summary>
        /// Writes in log that a instance with "dst" is
        /// generated
        /// </summary>
        /// <param name="dst">The instance</param>
        public void WriteNewInstance(string dst)
        {
            this.Write("Creating new instance: " + dst);
        }
        public void WriteTx(string cmd)
        {
            this._lasttx = DateTime.Now;
            this.Write("TX > " + cmd);
        }
        public void WriteRx(string resp)
        {
            this.Write("RX < " + resp);
        }

        /// <summary>
        /// A default or numbered file suits any device; a device-specific file suits only a device
        /// equal to the one that created it.
        /// </summary>
        internal bool IsSuitedFor(Device device)
        {
            if (haveDeviceSpecificFile)
            {
                return this.device.Equals(device);
            }
            return true;
        }
    }
}
