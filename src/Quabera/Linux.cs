namespace Quabera
{
    /// <summary>
    /// Settings for the reader's Linux USB modes plus its serial and keyboard outputs.
    /// </summary>
    public class Linux
    {
        // ******* constructor
        internal Linux(Reader r) { _reader = r; _rs232 = new StxEtxSerialPort(r, 0);
                                                // Port index 0 is RS232 and index 1 is USB serial;
                                                // the index is sent in every port command.
                                                _usbserial = new StxEtxSerialPort(r, 1);
                                                UsbHid = new StxEtxUsbHid(r); }

        /// <summary>
        /// Disables the USB device
        /// </summary>
        public void DisableUsbDevice()
        {
            // The final digit of "EE000x" picks the USB function: 0 none, 1 serial, 3 keyboard, 5
            // network.
            _reader.StxEtxRequest("EE0000");
        }

        /// <summary>
        /// Configures the CDC-ACM USB device as serial port
        /// </summary>
        public void ConfigureUsbSerialDevice()
        {
            _reader.StxEtxRequest("EE0001");
        }

        /// <summary>
        /// Configures the HID USB device as HID keyboard
        /// </summary>
        public void ConfigureUsbHidDevice()
        {
            _reader.StxEtxRequest("EE0003");
        }

        /// <summary>
        /// Configures the RNDIS USB device as ethernet interface
        /// </summary>
        public void ConfigureUsbNetworkDevice()
        {
            _reader.StxEtxRequest("EE0005");
        }

        private Reader _reader;
        private StxEtxSerialPort _usbserial;
        private StxEtxSerialPort _rs232;
        /// <summary>
        /// the underlying RS232-Serial-Port
        /// </summary>
        public StxEtxSerialPort Rs232 { get { return _rs232; } }

        /// <summary>
        /// The serial port exposed over the mini-USB connector
        /// </summary>
        public StxEtxSerialPort UsbSerial { get { return _usbserial; } }

        /// <summary>
        /// The USB keyboard
        /// </summary>
        public StxEtxUsbHid UsbHid { get; private set; }
    }
}
