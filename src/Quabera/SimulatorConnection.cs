/*
 * Answers STX/ETX command frames from a tab-separated file in place of a device. Open loads each
 * line as a command, a reply and an optional delay. Write collects outgoing text until a complete
 * frame is present, and CheckStxEtx then queues the framed reply bytes. ReadChar, ReadTo and
 * ReadExisting take those bytes one at a time and block while none are queued. Baud rate, timeouts
 * and the closing handler are accepted but have no effect.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO.Ports;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.IO;

namespace Quabera
{
    class SimulatorConnection:Connection
    {
        /// <summary>
        /// Keys are command text without framing or checksum. Lookups use the uppercased command,
        /// so a key holding lowercase letters never matches.
        /// </summary>
        private Dictionary<string, Response> _command;

        private struct Response
        {
            private string _data;
            private int _delay;

            public Response(string data, int delay)
            {
                _data = data;
                _delay = delay;
            }

            public string Data
            {
                get
                {
                    return _data;
                }
            }

            public int Delay
            {
                get
                {
                    return _delay;
                }
            }
        }

        private string _path;
        private StringBuilder _sb;

        /// <summary>
        /// Holds reply bytes queued by CheckStxEtx for the read methods. Take blocks until a byte
        /// is available.
        /// </summary>
        private BlockingCollection<byte> _cmdbuf;
        public override EventHandler PortClosingEventHandler{get{return null;}set{}}
        public SimulatorConnection(string path)
        {
            _command = new Dictionary<string, Response>();
            _path = path;

            _cmdbuf = new BlockingCollection<byte>();

            _sb = new StringBuilder();

            Open();
        }
        /// <summary>
        /// Returns connection status
        /// </summary>
        public override bool IsOpen
        {
            get
            {
                // The connection counts as open while at least one command is loaded, so an empty
                // file reads as closed.
                return _command.Count > 0;
            }
        }

        public override bool CanNegotiate
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        public override int ReadTimeout
        {
            get { return 0; }
            set { }
        }
        /// <summary>
        /// Not implemented
        /// </summary>
        public override int WriteTimeout
        {
            get { return 0; }
            set { }
        }
        /// <summary>
        /// Opens the connection.
        /// </summary>
        public override void Open()
        {
            char[] chars = new char[] { '\t' };
            // Column 0 is the command, column 1 the reply and an optional column 2 an integer
            // delay (0 if absent). A line without a tab throws IndexOutOfRangeException, and a
            // repeated command throws ArgumentException from Dictionary.Add.
            StreamReader sr = new StreamReader(_path);
            _command.Clear();
            using (sr)
            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                string[] parts = line.Split(chars);
                int delay;
                if(parts.Length > 2)
                {
                    delay = int.Parse(parts[2]);
                }
                else
                {
                    delay = 0;
                }
                _command.Add(parts[0], new Response(parts[1], delay));
            }
        }
        /// <summary>
        /// Closes the connection.
        /// </summary>
        public override void Close()
        {
            _command.Clear();
        }
        /// <summary>
        /// Flushes the connection.
        /// </summary>
        public override void Flush()
        {
            // Only unmatched written text is discarded, and reply bytes already queued stay
            // readable.
            _sb.Clear();
        }


        /// <summary>
        /// Writes the specified UTF8 string to port.
        /// </summary>
        /// <param name="src">UTF8 string for writing.</param>
        public override void Write(string src)
        {
            _sb.Append(src);
            CheckStxEtx();
        }

        /// <summary>
        /// Writes the byte array to the port
        /// </summary>
        /// <param name="src">Byte array for writing.</param>       
        public override void Write(byte[] src)
        {
            // A null array appends nothing but still triggers the frame check.
            _sb.Append(src == null ? string.Empty : Encoding.ASCII.GetString(src));
            CheckStxEtx();
        }

        public override string ReadTo(string stop)
        {
            string buf;
            string result = String.Empty;

            do
            {
                // Queued characters are read until one equals the first character of stop, and the
                // text before it is returned. The call blocks while nothing is queued.
                buf = ReadChar().ToString();
                result += buf;
            }
            while (buf[0] != stop[0]);
            return result.Substring(0, result.Length - 1);

        }

        public override char ReadChar()
        {
            return (char)_cmdbuf.Take();
        }
        
        public override string ReadExisting()
        {
            // Returns exactly one character and blocks until one is queued.
            string result = ReadChar().ToString();
            return result;
        }

        public override string Target
        {
            get {
                return "Simulator (" + _path + ")";
            }
        }

        public override int BaudRate
        {
            get
            {
                return 0;
            }
            set
            {
            }            
        }

        public override int MaxBaudRate
        {
            get
            {
                return 0;
            }
        }

        #region private
        /// <summary>
        /// Checks the written data for a complete STX/ETX frame and queues the simulated response.
        /// </summary>
        /// <returns>Always false.</returns>
        private bool CheckStxEtx()
        {
            // A frame is complete when the buffer starts with STX and its second-to-last character
            // is ETX, the last one being the checksum. The checksum is not verified.
            string buf = _sb.ToString();

            if (buf.StartsWith("\u0002") && buf.Length > 2)
            {
                if (buf.Substring(buf.Length - 2, 1).Equals("\u0003"))
                {
                    // STX, ETX and the checksum are stripped and the rest is uppercased, so STX
                    // "2004" ETX plus a checksum character gives "2004".
                    string parse = buf.Substring(1, buf.Length-3).ToUpper();
                    string resp;

                    if (_command.ContainsKey(parse))
                    {
                        Response r = _command[parse];
                        // A known command is answered with ACK, STX, the stored reply and ETX.
                        resp = "\u0006" + "\u0002" + r.Data + "\u0003";
                    }
                    else
                    {
                        // An unknown command gets the reader's error reply (SYN) carrying its own
                        // function code and error 03. The command must be at least 4 characters long.
                        resp = "\u0016" + "\u0002" + parse.Substring(0,4) + "03" + "\u0003";
                    }
                    // Reader.Checksum is computed over the whole reply, ACK or SYN included, and
                    // appended as text.
                    resp += Reader.Checksum(resp).ToString();

                    foreach (var item in Encoding.ASCII.GetBytes(resp))
                    {
                        _cmdbuf.Add(item);
                    }
                    // The buffer is cleared only after a complete frame, so text that does not
                    // start with STX stays until Flush.
                    _sb.Clear();
                }
            }
            return false;
        }
        #endregion

        public override ConnectionType Type
        {
            get { return ConnectionType.Unknown; }
        }
    }
}
