/*
 * Talks to a transponder reader over a Connection with STX/ETX framed requests and an XOR
 * checksum, and exposes static port searches through one shared discovery object. Every public
 * constructor creates the connection and then calls Initialize. Initialize opens the port and
 * builds the command-group and transponder objects that send through this instance. It negotiates
 * the baud rate for negotiable serial devices and, when asked, performs the ESC handshake and
 * reads device info and Supports. Real-time inventory runs on a worker thread controlled by two
 * volatile flags. The log writer is static and shared by every instance.
 */
using Microsoft.Win32;
using System;
using System.Threading;
using System.IO.Ports;
using System.Net;
using System.IO;
using System.Text;
using System.Net.NetworkInformation;

namespace Quabera
{
    public class Reader
    {
        #region members
        /// <summary>
        /// Transport used by every request; the timeout, baud rate, open and close members below
        /// forward to it.
        /// </summary>
        Connection _connection;
        Supports _supports;
        SystemControl _systemcontrol;
        Bluetooth _bluetooth;
        PeripheryControl _peripherycontrol;
        Firmware _firmware;
        TagBuffer _tagbuffer;
        SmartRead _smartread;
        Fifo _fifo;

        //Transponders
        Iso15693 _iso15693;
        ICode _icode;
        Gen2 _gen2;
        Em4205 _em4205;
        Hitag1 _hitag1;
        Titan _titan;
        Unique _unique;
        TemicE555x _temicE555x;
        Mode3 _mode3;

        Linux _linux;

        /// <summary>
        /// Milliseconds to sleep after each matched StxEtxRequest; Initialize resets it to 0 and
        /// HandleDeviceIrregularities may raise it.
        /// </summary>
        int _delay;
        /// <summary>
        /// Set by Initialize when init is true or by InitDeviceInfo; Name, Version and ToString
        /// read it.
        /// </summary>
        DeviceInfo _devinfo;
        /// <summary>
        /// Static, so every Reader in the process writes to the same log; CreateLogWriter replaces
        /// it when a new device does not suit it.
        /// </summary>
        static LogWriter _log;
        /// <summary>
        /// Initialize tries Open RETRIES times (2) and the init handshake RETRIES + 1 times (3).
        /// </summary>
        const int RETRIES = 2;
        /// <summary>
        /// A request is sent as STX + command + ETX + checksum; replies are checked for a leading
        /// NAK, ACK or SYN.
        /// </summary>
        const char STX = (char)0x02;
        const char ETX = (char)0x03;
        const char ACK = (char)0x06;
        const char NAK = (char)0x15;
        const char SYN = (char)0x16;
        const char ESC = (char)0x1b;
        /// <summary>
        /// Worker of the current real-time inventory; StopRealTimeInventory joins it.
        /// </summary>
        Thread _rtiThread;
        /// <summary>
        /// Written by the caller's thread and read by the inventory thread; _stop alone ends the
        /// outer loop, while _stop together with _force also ends the inner read loop.
        /// </summary>
        volatile bool _stop;
        volatile bool _force;

        //OS Specific commands
        static DeviceDiscovery _operatingsystem = DeviceDiscovery.Get();
        #endregion

        /// <summary>
        /// Last strategy passed to Initialize, reported by the InitStrategy property.
        /// </summary>
        private InitStrategy _InitStrategy = InitStrategy.FindFastest;
        public bool NoInit = false;

        #region constructor
        public Reader(SerialPort port, InitStrategy strategy = InitStrategy.FindFastest, bool init = true)
        {
            Device = new Device() { Port = port.PortName };
            // The log writer is chosen from this Device before the connection exists, so the first
            // log line can name the port.
            CreateLogWriter(Device);
            _log.WriteNewInstance(port.PortName);
            _connection = Connection.Create(port);
            // Unlike the string and Device constructors, the selected baud rate here is fixed at
            // 9600.
            Initialize(init, strategy, 9600);  
        }
        #endregion

        #region static methods
        public static Device[] GetSerialPorts()
        {
            // The static searches share one discovery object and use a 1000 ms timeout.
            return _operatingsystem.Search(ConnectionType.Serial, 1000);
        }
        public static Device[] GetUsbPorts()
        {
            return _operatingsystem.Search(ConnectionType.Usb, 1000);
        }
        #endregion

        public Device Device { get; private set; }
        public Reader(string dst, 
                        InitStrategy strategy = InitStrategy.FindFastest, 
                        bool init = true,
                        int selBaudrate = 9600) 
            : this(dst, null, strategy, init,selBaudrate) {}
        public Reader(Device dst, InitStrategy strategy = InitStrategy.FindFastest, bool init = true, int selBaudrate = 9600) 
            : this(dst.Target, dst, strategy, init, selBaudrate) { }
        public Reader(Device dst, int readTimeout, InitStrategy strategy = InitStrategy.FindFastest, bool init = true, int selBaudrate = 9600)
            : this(dst.Target, dst, strategy, init, selBaudrate, readTimeout) { }
        /// <summary>
        /// All string and Device constructors end up here. When no Device is passed in, the reader
        /// gets a Device of the connection's type.
        /// </summary>
        private Reader(string dst, Device dev, InitStrategy strategy, bool init, int selBaudrate, int? readTimeout = null)
        {
            CreateLogWriter(dev);
            _log.WriteNewInstance(dst);
            _connection = Connection.Create(dst);
            // Set before Initialize; StxEtxEsc and a successful Negotiate change the timeout only
            // temporarily and restore it, so this value stays in force afterwards.
            if (readTimeout != null)
                _connection.ReadTimeout = (int)readTimeout;
            if (dev != null)
            {
                Device = dev;
            }
            else if (_connection != null)
            {
                Device dummyDev = new Device();
                dummyDev.Type = _connection.Type;
                Device = dummyDev;
            }
            Initialize(init, strategy, selBaudrate);
        }

        
        /// <summary>
        /// The Device is typed TcpIp, so Initialize skips baud negotiation even though FindFastest
        /// is passed.
        /// </summary>
        public Reader(IPAddress address, bool init = true)
        {
            Device = new Device() { Type = ConnectionType.TcpIp, Address = address };
            CreateLogWriter(Device);
            _log.WriteNewInstance(address.ToString());
            _connection = Connection.Create(address);
            Initialize(init, InitStrategy.FindFastest, 9600);  
        }
        public LogWriter logwriter
        {
            get { return _log; }
        }
        /// <summary>
        /// Connects to the first USB port found with AssumeSelected at 9600; AutoPort throws
        /// IOException when no USB port exists.
        /// </summary>
        public Reader() : this(AutoPort(), InitStrategy.AssumeSelected, true, 9600) { }

        #region public methods
        public Supports Supports
        {
            get { return _supports; }
            set { _supports = value; }
        }

        public SystemControl SystemControl
        {
            get
            {
                return _systemcontrol;
            }
        }

        public Bluetooth Bluetooth
        {
            get
            {
                return _bluetooth;
            }
        }

        public Firmware Firmware
        {
            get
            {
                return _firmware;
            }
        }

        public PeripheryControl PeripheryControl
        {
            get
            {
                return _peripherycontrol;
            }
        }

        public TagBuffer Tagbuffer
        {
            get
            {
                return _tagbuffer;
            }
        }

        public SmartRead SmartRead
        {
            get
            {
                return _smartread;
            }
        }

        public Fifo Fifo
        {
            get
            {
                return _fifo;
            }
        }

        public Iso15693 Iso15693
        {
            get 
            {
                return _iso15693;
            }
        }

        public ICode ICode
        {
            get
            {
                return _icode;
            }
        }

        public Gen2 Gen2
        {
            get
            {
                return _gen2;
            }
        }

        public Hitag1 Hitag1
        {
            get
            {
                return _hitag1;
            }
        }
        public Titan Titan
        {
            get
            {
                return _titan;
            }
        }

        public Unique Unique
        {
            get
            {
                return _unique;
            }
        }

        public TemicE555x TemicE555x
        {
            get
            {
                return _temicE555x;
            }
        }

        public Em4205 Em4205
        {
            get
            {
                return _em4205;
            }
        }

        public Mode3 Mode3
        {
            get
            {
                return _mode3;
            }
        }

        public Linux Linux
        {
            get
            {
                return this._linux;
            }
        }

        //Transponders

        public ITransponderProtocol GetProtocolForTagType(TagType tagType)
        {
            
            // Returns the protocol object created in Initialize for the tag type; Em4x05 maps to
            // the Em4205 object and any unlisted type throws NotImplementedException.
            switch (tagType)
            {
                case TagType.Iso15693:
                    return this.Iso15693;
                case TagType.ICode:
                    return this.ICode;
                case TagType.Gen2:
                    return this.Gen2;
                case TagType.Hitag1:
                    return this.Hitag1;
                case TagType.Titan:
                    return this.Titan;
                case TagType.Unique:
                    return this.Unique;
                case TagType.TemicE555x:
                    return this.TemicE555x;
                case TagType.Em4x05:
                    return this.Em4205;
                case TagType.Mode3:
                    return this.Mode3;
                default:
                    throw new NotImplementedException("Transponder protocol for "+ TagTypeMethods.GetDisplayString(tagType));
    }
        }

        #region StxEtx
        public string StxEtxRequest(string cmd)
        {
            // Request and reply are paired: the reply must begin with the same four-character
            // function code as the command.
            StxEtxTransmitRequest(cmd);
            string resp = StxEtxWaitResponse(true);
            // A leading BBBB (exact case) or 102C (any case) is not echoed, so it is removed
            // before comparing; e.g. command 102C0A01 is matched against a reply starting with
            // 0A01.
            if (cmd.StartsWith("BBBB") || cmd.ToUpper().StartsWith("102C")) cmd = cmd.Substring(4);
            if (resp.Substring(0, 4).ToUpper() != cmd.Substring(0, 4).ToUpper())
            {
                throw new StxEtxFunctionMismatchException(cmd, resp);
            }
            // The pause happens only after a matched reply, since a mismatch throws first.
            if (_delay > 0)
            {
                System.Threading.Thread.Sleep(_delay);
            }
            return resp;
        }

        public void StxEtxTransmitRequest(string cmd)
        {
            // Stale input is discarded first so the following read sees only the reply to this
            // command.
            _connection.Flush();
            // The checksum character is the XOR of STX, the command and ETX.
            _connection.Write(STX + cmd + ETX + Checksum(STX + cmd + ETX));
            _log?.WriteTx(cmd);
        }

        public string StxEtxWaitResponse(bool ack)
        {
            string resp = "";
            try 
            {
                // The first character alone decides a NAK, which throws before the rest of the
                // frame is read.
                resp = _connection.ReadChar().ToString();
                if (resp.StartsWith(NAK.ToString()))
                {
                    _log?.Write("NAK received");
                    throw new StxEtxNakException(resp); 
                }
                // The rest is read up to and including ETX, then one more character for the
                // checksum.
                resp += _connection.ReadTo(ETX.ToString());
                resp += ETX.ToString();
                resp += _connection.ReadChar().ToString();
            }
            catch (TimeoutException ex) 
            {
                // On timeout the partial frame read so far is logged before rethrowing.
                _log?.Write("Timeout", resp);
                throw ex; 
            }
            // In ack mode, characters before an ACK+STX or SYN+STX pair are dropped and logged; if
            // no such pair exists the whole reply is dropped, and the empty result then fails the
            // ACK check below.
            if (ack)
            {
                System.Text.StringBuilder alt = new System.Text.StringBuilder();
                string syn = SYN.ToString() + STX;
                string ack1 = ACK.ToString() + STX;
                while (resp.Length > 0 && !resp.StartsWith(syn) && !resp.StartsWith(ack1))
                {
                    alt.Append(resp[0]);
                    resp = resp.Substring(1);
                }
                if (alt.Length > 0)
                {
                    _log?.Write("RX Skipped", alt.ToString());
                }
            }
            // A SYN reply becomes a StxEtxException, whose Code is what callers such as StxEtxEsc
            // and Initialize check, e.g. for DeviceNotReady.
            if (resp.StartsWith(SYN.ToString()))
            {
                _log?.Write("SYN received", resp);
                throw new StxEtxException(resp);
            }
            if (ack && !resp.StartsWith(ACK.ToString()))
            {
                _log?.Write("Framing Error", resp);     
                throw new StxEtxFramingException(resp);
            }
            // Because the reply includes its own checksum, the XOR over all its characters must
            // come out as 0.
            if (Checksum(resp) != 0)
            {
                _log?.Write("Checksum error", resp);
                throw new StxEtxChecksumException(resp);
            } 
            
            // Substring(2, Length - 4) drops the two leading characters and the trailing ETX and
            // checksum, e.g. ACK STX 0A01 ETX c yields 0A01.
            _log?.WriteRx(resp.Substring(2,resp.Length - 4));
            return resp.Substring(2, resp.Length - 4);
        }
        #endregion

        #region Raw
        public char ReadChar()
        {
            return _connection.ReadChar();
        }

        public string ReadLine()
        {
            // Reads up to Environment.NewLine or until the read timeout expires; only non-empty
            // lines are logged.
            string resp = _connection.ReadTo(Environment.NewLine);
            if (resp.Length > 0) _log?.WriteRx(resp);
            return resp;
        }

        public string ReadExisting()
        {
            string resp = _connection.ReadExisting();
            if (resp.Length > 0) _log?.WriteRx(resp);
            return resp;
        }

        #endregion

        public EventHandler PortClosingEventHandler
        {
            get 
            {
                return _connection.PortClosingEventHandler;
            }
            set
            {
                _connection.PortClosingEventHandler = value;
            }
        }
        public void Flush()
        {
            _connection.Flush();
        }
        #endregion

        #region internal methods
        /// <summary>
        /// XOR of all characters, e.g. STX, A, B, ETX gives 0x02 ^ 0x41 ^ 0x42 ^ 0x03 = 0x02; since
        /// x ^ x = 0, a frame that ends with its own checksum XORs to 0.
        /// </summary>
        internal static char Checksum(string src)
        {
            char result = (char)0x00;
            char[] chars = src.ToCharArray();
            for (int i = 0; i < src.Length;i++ )
            {
                result = (char)(result ^ chars[i]);
            }
            return result;
        }

        protected internal void StxEtxEsc(bool test = true)
        {
            _log?.Write("TX > [ESC]");
            // ESC is written raw without framing; the 250 ms pause and flush discard any bytes
            // that arrive meanwhile.
            _connection.Write(ESC.ToString());
            System.Threading.Thread.Sleep(250);
            Flush();
            // The interface test runs up to 3 times with a 1000 ms timeout; after three failures
            // the method returns without an error, and the previous timeout is restored either
            // way.
            if (test)
            {
                int tmp = _connection.ReadTimeout;
                _connection.ReadTimeout = 1000;
                int retry = 3;
                while (retry > 0)
                {
                    try
                    {
                        SystemControl.InterfaceTest();
                    }
                    catch (StxEtxException ex)
                    {
                        // After DeviceNotReady it waits 500 ms and reads one more framed reply
                        // before the next try.
                        if (ex.Code == StxEtxError.DeviceNotReady)
                        {
                            System.Threading.Thread.Sleep(500);
                            StxEtxWaitResponse(true);
                        }
                        retry--;
                        continue;
                    }
                    catch 
                    {
                        System.Threading.Thread.Sleep(250);
                        Flush();
                        retry--;
                        continue;
                    }
                    break;
                }
            _connection.ReadTimeout = tmp;
            Flush();
            }
        }
        #endregion
       
        #region public methods
        public void TransmitRaw(byte[] data)
        {
            // Logs the bytes as hex pairs followed by their ASCII text, e.g. {0x41, 0x42} is
            // logged as 41 42  : AB.
            string hex = "";
            foreach (byte b in data)
                hex += b.ToString("X2") + " ";
            hex += " : ";
            hex += System.Text.Encoding.ASCII.GetString(data);
            _log?.Write("TX Raw > " + hex);
            try
            {
                _connection.Write(data);
            }
            catch (IOException ex)
            {
                // An IOException on write is logged and the connection closed, but it is not
                // rethrown, so the caller gets no error.
                _log?.Write("System.IO.IOException: " + ex.Message);
                try 
                {
                    Close();
                }
                catch { }
                _log?.Write("Connection closed");
                
            }
        }

        public void TransmitRaw(byte bdata)
        {
            byte[] data = { bdata };
            TransmitRaw(data);
        }

        public static Device[] GetTcpIpPorts(int timeout = 1000)
        {
            return _operatingsystem.Search(ConnectionType.TcpIp, timeout);
        }

        public static Device[] GetBluetoothPorts(bool outgoing = true, bool ingoing = false, bool ingoingdefault = false)
        {
            // Each true argument ORs its connection type onto Unknown; SearchBluetooth keeps
            // devices whose type is among the resulting flags.
            ConnectionType type = ConnectionType.Unknown;
            if (outgoing)
            {
                type |= ConnectionType.Bluetooth;
            }
            if (ingoing)
            {
                type |= ConnectionType.BluetoothIn;
            }
            if (ingoingdefault)
            {
                type |= ConnectionType.BluetoothDefaultIn;
            }
            return _operatingsystem.Search(type, 1000);
        }

        public static Device[] GetPorts(ConnectionType type = ConnectionType.All, int timeout = 1000)
        {
            return _operatingsystem.Search(type, timeout);
        }

        public void Close()
        {
            // Closing a reader that is not open does nothing, and errors while closing are
            // swallowed.
            if (_connection.IsOpen)
            {
                _log?.Write("Closing Port " + _connection.Target);
                try
                {
                    _connection.Close();
                }
                catch {}
            }
        }
        public void Open(InitStrategy strategy = InitStrategy.Default, int baud = 9600)
        {
            // Does nothing if already open; any failure is logged and rethrown.
            if (!_connection.IsOpen)
            {
                _log?.Write("Opening Port " + _connection.Target);
                try
                {
                    _connection.Open();
                    
                    // Negotiate uses SystemControl, so a non-Default strategy works only after
                    // Initialize has created it.
                    if (strategy != InitStrategy.Default && _connection.CanNegotiate)
                    {
                        Negotiate(strategy,baud);
                    }

                }
                catch (Exception ex)
                {
                    _log?.Write(ex.ToString());
                    throw; 
                }
            }
        }
        public bool IsConnected
        {
            get
            {
                return _connection.IsOpen;
            }
        }
        public string TargetName
        {
            get
            {
                return _connection.Target;
            }
        }

        public ConnectionType ConnectionType
        {
            get
            {
                return _connection.Type;
            }
        }

        public string Name
        {
            get
            {
                return _devinfo.Name;
            }
        }

        public string Version
        {
            get
            {
                return _devinfo.Version;
            }
        }

        public int Baudrate
        {
            get
            {
                return _connection.BaudRate;
            }
        }

        public int ReadTimeout
        {
            get
            {
                return _connection.ReadTimeout;
            }
            set
            {
                _connection.ReadTimeout = value;
            }
        }

        public int WriteTimeout
        {
            get
            {
                return _connection.WriteTimeout;
            }
            set
            {
                _connection.WriteTimeout = value;
            }
        }

        public int Delay
        {
            get
            {
                return _delay;
            }
            set
            {
                _delay = value;
            }
        }

        public InitStrategy InitStrategy
        {
            get
            {
                return _InitStrategy;
            }
        }
        
        public override string ToString()
        {
            return _devinfo.ToString();
        }
        #endregion

        #region private methods
        private static string AutoPort()
        {
            Device[] devs = GetUsbPorts();
            if (devs.Length == 0)
            {
                throw new System.IO.IOException();
            }
            return devs[0].Port;
        }

        public void Initialize(bool init, InitStrategy strategy = InitStrategy.FindFastest, int SelBaudrate = 9600)
        {
            // Every Initialize starts with no delay; HandleDeviceIrregularities may set one once
            // device info is known.
            _delay = 0;
            _InitStrategy = strategy;
            int tries = 0;
            // Open is attempted twice, and the second failure is rethrown.
            while (tries < RETRIES)
            {
                try 
                { 
                    // Default keeps Open from negotiating, since Negotiate needs SystemControl,
                    // which is only created below.
                    Open(InitStrategy.Default,9600); 
                }
                catch 
                { 
                    if (tries + 1 == RETRIES) { throw; }
                    tries++;
                    continue;
                }
                break;
            }
            //Create Subclasses
            _systemcontrol = new SystemControl(this);
            _bluetooth = new Bluetooth(this);
            _peripherycontrol = new PeripheryControl(this);
            _tagbuffer = new TagBuffer(this);
            _smartread = new SmartRead(this);
            _firmware = new Firmware(this);
            _fifo = new Fifo(this);

            //Transponders
            _iso15693 = new Iso15693(this);
            _icode = new ICode(this);
            _gen2 = new Gen2(this);
            _em4205 = new Em4205(this);
            _hitag1 = new Hitag1(this);
            _titan = new Titan(this);
            _unique = new Unique(this);
            _temicE555x = new TemicE555x(this);
            _mode3 = new Mode3(this);

            _linux = new Linux(this);
            
            Thread.Sleep(250);
            if (_connection.CanNegotiate && Device != null && Device.Type == ConnectionType.Serial)    // usb and bluetooth work only at 9600 bits
            {
                Negotiate(strategy, SelBaudrate);
                
            }
            // The handshake is tried up to three times (tries 0 to 2): send ESC with an interface
            // test, then read device info.
            if (init)
            {
                _log?.Write("Initialize...");
                _log?.Indent();
                tries = 0;
                while (tries <= RETRIES)
                {
                    try
                    {
                        StxEtxEsc(true);
                        _devinfo = _systemcontrol.ReadDeviceInfo(false);
                    }
                    catch (TimeoutException ex)
                    {
                        // On timeout the port is reopened and ESC is sent without a test before
                        // the next try; after the third timeout the loop ends with _devinfo still
                        // null.
                        Close();
                        Open(InitStrategy.Default,9600);
                        System.Threading.Thread.Sleep(250);
                        StxEtxEsc(false);   
                        tries++;
                        continue;
                    }
                    catch (StxEtxException ex)
                    {
                        // DeviceNotReady gets another ESC and a retry until the third attempt,
                        // where the reader is closed and the exception rethrown; any other StxEtx
                        // error closes and rethrows at once.
                        if (ex.Code == StxEtxError.DeviceNotReady)
                        {
                            if (ex.Code == StxEtxError.DeviceNotReady && tries == RETRIES)
                            {
                                Close();
                                _log?.Unindent();
                                _log?.Write("Initialization finished with error: DeviceNotReady");
                                throw;
                            }
                        StxEtxEsc(false);
                        tries++;
                        continue;
                        }
                        Close();
                        _log?.Unindent();
                        _log?.Write("Initialization finished with error");
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other error is logged and the port reopened before the next try.
                        _log?.Write("Initialization error:"+ex.ToString());
                        Close();
                        Open(InitStrategy.Default, 9600);
                        tries++;
                        continue;
                    }
                    break;
                }
                // Reached when no attempt produced device info; the reader is closed and a generic
                // initialization error thrown.
                if (_devinfo == null)
                {
                    Close();
                    _log?.Unindent();
                    _log?.Write("Initialization finished with error");
                    throw new StxEtxException("Initialization");
                }
                HandleDeviceIrregularities();
                try
                {
                    // Supports is built after device info and the delay are set; a failure closes
                    // the port and passes the exception on.
                    _supports = new Supports(this);
                }
                catch (Exception ex) 
                { 
                    Close(); 
                    _log?.Unindent();
                    _log?.Write("Initialization finished with error");
                    throw ex; 
                }  
                _log?.Unindent();
                _log?.Write("Initialization finished.");
            }
        }

        private void HandleDeviceIrregularities() 
        {
            // The SIL1500 model gets a 50 ms pause after every StxEtxRequest.
            if (_devinfo != null && _devinfo.Name.Equals("SIL1500"))
            {
                _delay = 50; 
            }
        }

        private void CreateLogWriter(Device device)
        {
            // Only one log writer exists at a time: a device it does not suit closes the current
            // writer and opens a new one, which every other Reader then shares.
            if (_log == null)
            {
                _log = new LogWriter(device);
            }
            else if (!_log.IsSuitedFor(device))
            {
                _log.Close();
                _log = new LogWriter(device);
            }
        }
        private bool Negotiate(InitStrategy strategy, int selbaudrate)
        {
            // Probing uses a 500 ms read timeout; the caller's timeout is restored only when
            // negotiation ends without an exception.
            int tmptimeout = _connection.ReadTimeout;
            _connection.ReadTimeout = 500;
            if (strategy == InitStrategy.DetectCurrent || strategy == InitStrategy.FindFastest)
            {
                // Detection tries 9600 first, then the other rates from fastest down; the first
                // rate where ESC plus an interface test succeeds, or the device reports
                // DeviceNotReady, is taken as the current rate.
                int[] baudrates = { 9600, 230400, 115200, 57600, 38400, 28800, 19200, 14400, 4800 };
                _log?.Write("Detecting baud rate...");
                _log?.Indent();
                bool baudDetected = false;
                foreach (int baud in baudrates)
                {
                    try 
                    {
                        // Rates above MaxBaudRate are skipped; exceptions whose message starts
                        // with Timeout go unlogged, others are logged, and the next rate is tried.
                        if (baud <= _connection.MaxBaudRate)
                        {
                            _log?.Write("Setting Baud rate to "+ baud.ToString());
                            _connection.BaudRate = baud;
                            StxEtxEsc(true);
                            _connection.Flush();
                            SystemControl.InterfaceTest();
                            baudDetected = true;
                            break;
                        }
                    }
                    catch (StxEtxException ex) 
                    { 
                        if (ex.Code == StxEtxError.DeviceNotReady)
                        {
                            baudDetected = true;
                            break;
                        }
                    }
                    catch (Exception ex) { if (!ex.Message.StartsWith("Timeout")) _log?.Write(ex.ToString()); }
                }
                _log?.Unindent();
                if (baudDetected) _log?.Write("Detected baud rate: " + _connection.BaudRate.ToString());
                else 
                {
                    // No rate answered, so the connection is closed and an exception thrown.
                    _log?.Write("Error detecting baud rate");
                    _connection.Close();
                    _log?.Write("Connection closed");
                    throw new Exception("Error detecting baud rate, no answer from device");
                }
            }
            if (strategy == InitStrategy.FindFastest)
            {
                // From fastest down, the device is told the new rate first, then the host switches
                // and tests; e.g. with MaxBaudRate 115200, 230400 is skipped and 115200 is tried
                // first.
                int[] baudrates = { 230400, 115200, 57600, 38400, 28800, 19200, 14400, 9600 };
                _log?.Write("Negotiating baud rate...");
                _log?.Indent();
                StxEtxEsc(true);
                foreach (int baud in baudrates)
                {
                    if (baud <= _connection.MaxBaudRate)
                    {
                        _log?.Write("Setting Baud rate to " + baud.ToString());
                        try
                        {
                            SystemControl.SetBaudRate(baud);
                            _connection.BaudRate = baud;
                            System.Threading.Thread.Sleep(250);
                            _connection.Flush();
                            SystemControl.InterfaceTest();
                            _log?.Unindent();
                            _log?.Write("Negotiated baud rate: " + _connection.BaudRate.ToString());
                            break;
                        }
                        catch (StxEtxException ex)
                        {
                            // InvalidParameterValue means the device rejects the rate and the next
                            // lower one is tried; other device errors propagate without closing,
                            // while non-StxEtx errors close the connection first.
                            if (ex.Code != StxEtxError.InvalidParameterValue) { throw; }
                            _log?.Write("Baud rate not supported!");
                            continue;
                        }
                        catch (Exception ex)
                        {
                            _log?.Write("Error setting Baudrate to: "+_connection.BaudRate.ToString()+" Description: "+ex.Message);
                            _connection.Close();
                            _log?.Write("Connection closed");
                            throw;
                        }
                    }
                        
                }
            }
            // AssumeSelected trusts the caller's rate and changes only the host side, without
            // testing the device.
            if (strategy == InitStrategy.AssumeSelected){
                _log?.Write("Setting Baud rate to " + selbaudrate.ToString());
                try
                {
                    _connection.BaudRate = selbaudrate;
                    System.Threading.Thread.Sleep(250);
                    _connection.Flush();
                    _log?.Unindent();
                    _log?.Write("Negotiated baud rate: " + _connection.BaudRate.ToString());                    
                }
                catch (Exception ex)
                {
                    _log?.Write("Error setting Baudrate to: " + _connection.BaudRate.ToString() + " Description: " + ex.Message);
                    _connection.Close();
                    _log?.Write("Connection closed");
                    throw;
                }                
            }
            _connection.ReadTimeout = tmptimeout;
            return true;
        }
        /// <summary>
        /// Reads device info only if it is still missing, e.g. after Initialize with init false.
        /// </summary>
        public void InitDeviceInfo()
        {
            if (_devinfo == null)
            {
                _devinfo = _systemcontrol.ReadDeviceInfo(false);
            }      
        }

        /// <summary>
        /// Reopens a closed connection at 9600 without negotiation, then suspends SmartRead;
        /// returns whether the connection is open.
        /// </summary>
        public bool DeviceConnect()
        {
            if (!IsConnected)
            {
                Open(InitStrategy.Default,9600);
                SmartRead.Suspend();
            }
            return IsConnected;
        }

        public ReaderInfo GetReaderInfo()
        {
            return new ReaderInfo(this);
        }
        #endregion

        public delegate void RealTimeInventoryTagHandler(Tag tag);

        public event RealTimeInventoryTagHandler RealTimeInventoryTag;

        public delegate void RealTimeInventoryFinishedHandler(int count);

        public event RealTimeInventoryFinishedHandler RealTimeInventoryFinished;

        internal delegate Inventory RealTimeInventoryParse(string resp);

        internal void StartRealTimeInventory(string cmd, bool loop, RealTimeInventoryParse parse)
        {
            // Command, loop flag and parser travel to the worker as one object, since Thread.Start
            // takes a single argument.
            RealTimeInventoryParameters par = new RealTimeInventoryParameters();
            par.Command = cmd;
            par.Loop = loop;
            par.Parse = parse;
            // _stop is cleared before the thread starts so a stop from an earlier run does not end
            // this one at once.
            _stop = false;
            _rtiThread = new System.Threading.Thread(RealTimeInventoryThread);
            _rtiThread.Start(par);
        }

        internal void StopRealTimeInventory(bool force)
        {
            // _force is set before _stop so the worker never sees a stop request without its force
            // flag; Join then blocks until the worker ends.
            _force = force;
            _stop = true;
            if (_rtiThread != null)
            {
                _rtiThread.Join();
            }
        }
        private class RealTimeInventoryParameters
        {
            public string Command;
            public bool Loop;
            public RealTimeInventoryParse Parse;
        }
        /// <summary>
        /// Runs on the worker thread, so both events are raised there; without force, a stop takes
        /// effect only after the current command's replies end with a zero-tag reply.
        /// </summary>
        private void RealTimeInventoryThread(object inparam)
        {
            RealTimeInventoryParameters par = inparam as RealTimeInventoryParameters;
            string resp;
            int count, totalcount; 
            do
            {
                totalcount = 0;
                // Each outer pass sends the command once and reads replies until one parses to
                // zero tags.
                StxEtxTransmitRequest(par.Command);
                do
                {
                    // count is reset to -1 so a reply that fails with one of the caught errors
                    // keeps the inner loop reading instead of ending it.
                    count = -1;
                    try
                    {
                        resp = StxEtxWaitResponse(true);
                        Inventory inv = par.Parse(resp);
                        foreach (Tag tag in inv)
                        {
                            if (RealTimeInventoryTag != null && tag != null)
                            {
                                RealTimeInventoryTag(tag);
                            }
                        }
                        count = inv.Tags.Count;
                        // E.g. replies with 3, 2 and 0 tags end the pass and report a total of 5.
                        totalcount += count;
                    }
                    catch (TimeoutException) { }   
                    catch (StxEtxChecksumException) { }
                    catch (StxEtxFramingException) { }
                    catch (StxEtxNakException) { }
                } while (count != 0 && !(_stop && _force));
                if (RealTimeInventoryFinished != null)
                {
                    RealTimeInventoryFinished(totalcount);
                }
        
            }while (par.Loop && !_stop);
        }
    }
}
