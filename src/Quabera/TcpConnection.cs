/*
 * Implements the connection contract over a TCP socket to the reader's fixed port. Received bytes
 * are decoded into a pending buffer that ReadTo, ReadChar and ReadExisting consume from the front.
 * Receive is the only place that reads the socket; it enforces the read timeout and detects a peer
 * that closed. Line-speed members report 0 since the link has none.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Quabera
{
    /// <summary>
    /// A reader reached over TCP. Bytes map to chars one to one, as on SerialConnection.
    /// </summary>
    internal class TcpConnection : Connection
    {
        /// <summary>
        /// The port the readers serve STX/ETX and their menu on.
        /// </summary>
        internal const int PORT = 10001;

        private static readonly Encoding _encoding = Encoding.GetEncoding(28591);
        private readonly string _host;
        private TcpClient _client;
        /// <summary>
        /// Holds chars received but not yet returned; data left over after one read stays here for
        /// the next.
        /// </summary>
        private readonly StringBuilder _pending = new StringBuilder();
        private readonly byte[] _buffer = new byte[4096];
        private int _readTimeout = 5000;
        private int _writeTimeout = 5000;
        private EventHandler _closing;

        internal TcpConnection(string host)
        {
            _host = host;
        }

        internal TcpConnection(IPAddress address) : this(address.ToString())
        {
        }

        public override ConnectionType Type
        {
            get { return ConnectionType.TcpIp; }
        }

        public override bool IsOpen
        {
            // Tracks only whether Close was called; a peer that went away is noticed only when
            // Receive next reads.
            get { return _client != null; }
        }

        public override bool CanNegotiate
        {
            get { return false; }
        }

        public override int ReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        public override int WriteTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }

        public override EventHandler PortClosingEventHandler
        {
            get { return _closing; }
            set { _closing = value; }
        }

        public override void Open()
        {
            _client = new TcpClient(_host, PORT);
            // Data left from an earlier session is dropped.
            _pending.Clear();
        }

        public override void Close()
        {
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }

        public override void Flush()
        {
            _pending.Clear();
            // Drains only data that has already arrived; Available above zero means Receive
            // returns without waiting.
            while (IsOpen && _client.Client.Available > 0)
            {
                Receive();
                _pending.Clear();
            }
        }

        public override void Write(string src)
        {
            Write(_encoding.GetBytes(src));
        }

        public override void Write(byte[] src)
        {
            if (!IsOpen)
            {
                throw new IOException("Connection to " + _host + " is closed.");
            }
            _client.Client.SendTimeout = _writeTimeout;
            _client.Client.Send(src);
        }

        public override string ReadTo(string stop)
        {
            int end;
            // Receives until the stop string appears. Each Receive may wait a full ReadTimeout, so
            // the total wait can be longer. Example: pending "12;34" with stop ";" returns "12"
            // and leaves "34".
            while ((end = _pending.ToString().IndexOf(stop, StringComparison.Ordinal)) < 0)
            {
                Receive();
            }
            string result = _pending.ToString(0, end);
            _pending.Remove(0, end + stop.Length);
            return result;
        }

        public override char ReadChar()
        {
            // A Receive either appends at least one char or throws, so index 0 exists afterwards.
            if (_pending.Length == 0)
            {
                Receive();
            }
            char c = _pending[0];
            _pending.Remove(0, 1);
            return c;
        }

        /// <summary>
        /// Returns what has arrived so far, without waiting; a link the peer closed is noticed
        /// here too.
        /// </summary>
        public override string ReadExisting()
        {
            // Poll also reports readable when the peer has closed; the following Receive then
            // reads zero bytes, closes the link and throws IOException.
            while (IsOpen && _client.Client.Poll(0, SelectMode.SelectRead))
            {
                Receive();
            }
            string result = _pending.ToString();
            _pending.Clear();
            return result;
        }

        public override string Target
        {
            get { return _host; }
        }

        public override int BaudRate
        {
            // The setter ignores its value.
            get { return 0; }
            set { }
        }

        public override int MaxBaudRate
        {
            get { return 0; }
        }

        /// <summary>
        /// Waits up to ReadTimeout for data. A closed peer closes the link and raises the closing
        /// event.
        /// </summary>
        private void Receive()
        {
            if (!IsOpen)
            {
                throw new IOException("Connection to " + _host + " is closed.");
            }
            int count;
            try
            {
                _client.Client.ReceiveTimeout = _readTimeout;
                count = _client.Client.Receive(_buffer);
            }
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.WouldBlock)
            {
                throw new TimeoutException("Timeout reading from " + _host);
            }
            // Zero bytes from a blocking Receive means the peer shut the connection down.
            if (count == 0)
            {
                Close();
                _closing?.Invoke(this, EventArgs.Empty);
                throw new IOException("Connection closed by " + _host);
            }
            _pending.Append(_encoding.GetString(_buffer, 0, count));
        }
    }
}
