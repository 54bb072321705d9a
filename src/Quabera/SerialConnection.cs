/*
 * Implements Connection over a System.IO.Ports.SerialPort, passing reads, writes, timeouts and
 * baud rate straight through to the port. The constructor puts the port into a fixed starting
 * configuration. The IsOpen getter watches for the port closing on its own and raises the closing
 * event once when it notices. Subscribers added through PortClosingEventHandler share that event
 * with a built-in handler that only writes a debug message.
 */
using System.IO.Ports;
using System.Diagnostics;
using System;

namespace Quabera
{
    internal class SerialConnection : Connection
    {
        public event EventHandler SerialPortClosingEventHandler;

        private SerialPort _port;
        private int _maxbaud;

        /// <summary>
        /// Last open state seen; IsOpen compares it with the port to detect a close that did not go
        /// through Close().
        /// </summary>
        bool _isopen;

        internal SerialConnection(string portname) : this(new SerialPort(portname))
        {}

        internal SerialConnection(SerialPort port)
        {
            _port = port;
            _maxbaud = 115200;
            // Closes first because SerialPort does not allow ReadBufferSize to be changed while
            // the port is open.
            _port.Close();
            _port.ReadBufferSize = 16384;
            _port.DtrEnable = true;
            _port.Handshake = Handshake.None;
            // Starts at 9600 baud, while MaxBaudRate reports 115200 as the upper limit.
            _port.BaudRate = 9600;
            _port.Parity = Parity.None;
            _port.StopBits = StopBits.One;
            _port.ReadTimeout = 5000;
            // Code page 28591 is ISO-8859-1, which maps each byte 0-255 to the char of the same
            // value, so ReadChar and ReadExisting return raw bytes as chars.
            _port.Encoding = System.Text.Encoding.GetEncoding(28591);            
            SerialPortClosingEventHandler += new EventHandler(SerialPortClosingHandler);
        }

        public override EventHandler PortClosingEventHandler
        {
            get
            {
                return SerialPortClosingEventHandler;
            }
            set
            {
                // Adds a wrapper around the given handler; earlier subscribers, including the
                // debug handler, are kept.
                SerialPortClosingEventHandler += new EventHandler(value.Invoke);
            }
        }

        private static void SerialPortClosingHandler(object sender, EventArgs e)
        {
            // Debug.Print calls are compiled only in DEBUG builds.
            Debug.Print("Serial Port: SerialConnection ClosingPortHandler");
        }

        public override bool IsOpen
        {
            get
            {
                // Acts only on a change from the cached state, so the event fires once per
                // unexpected close rather than on every poll.
                if (_isopen != _port.IsOpen)
                {
                    if (!_port.IsOpen)
                    {
                        Debug.Print("Serial Port: Closed");
                        _isopen = _port.IsOpen;
                        if (SerialPortClosingEventHandler != null)
                        {
                            SerialPortClosingEventHandler(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        Debug.Print("Serial Port: Open");
                        _isopen = _port.IsOpen;
                    }
                    _isopen = _port.IsOpen;
                }
                return _port.IsOpen;
            }
        }

        public override bool CanNegotiate
        {
            get { return true; }
        }

        public override int ReadTimeout
        {
            get
            {
                return _port.ReadTimeout;
            }
            set
            {
                _port.ReadTimeout = value;
            }
        }

        public override int WriteTimeout
        {
            get
            {
                return _port.WriteTimeout;
            }

            set
            {
                _port.WriteTimeout = value;
            }
        }

        public override void Open()
        {           
            _port.Open();
            // Drops bytes that arrived before opening, so the first read sees only new data.
            _port.DiscardInBuffer();
            _isopen = true;
        }

        public override void Close()
        {
            // Cleared before closing, so an explicit Close is not mistaken for an unexpected one
            // and raises no event.
            _isopen = false;
            _port.Close();
        }
        
        public override void Flush()
        {
            // Clears only received data; pending output is left in place.
            _port.DiscardInBuffer();
        }

        public override void Write(string src)
        {
            _port.Write(src);
        }

        public override void Write(byte[] src)
        {
            _port.Write(src, 0, src.Length);
        }

        public override string ReadTo(string stop)
        {
            return _port.ReadTo(stop);
        }

        public override char ReadChar()
        {
            return (char)_port.ReadChar();
        }

        public override string ReadExisting()
        {
            return _port.ReadExisting();
        }

        public override string Target
        {
            get { return _port.PortName; }
        }

        public override int BaudRate
        {
            get
            {
                return _port.BaudRate;
            }

            set
            {
                _port.BaudRate = value;
            }
        }

        public override int MaxBaudRate
        {
            get { return _maxbaud; }
        }


        public override ConnectionType Type
        {
            get { return ConnectionType.Serial; }
        }
    }
}
