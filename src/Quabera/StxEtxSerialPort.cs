using System;
using System.Linq;
using System.Text;

namespace Quabera
{
    /// <summary>
    /// Represents a serial port on a TG/VD{8 | 11 CL}K with Calvitec Linux
    /// 
    /// <para>Since it is emulated there are some limitations compared to an .NET
    /// <see cref="System.IO.Ports.SerialPort"/>. Baud-rates and framing are
    /// limited to the values supported by the CDC-ACM standard.</para>
    /// <para><b>Note</b> that methods like
    /// <see cref="System.IO.Ports.SerialPort.ReadLine"/> are not
    /// supported since there are no file-system APIs.</para>
    /// </summary>
    public class StxEtxSerialPort
    {
        // ****** constructor
        internal StxEtxSerialPort(Reader r, int intf) { _intf = intf; _reader = r; }
        
        /// <summary>
        /// Opens the port
        /// </summary>
        public void Open()
        {
            // Every port command is "EE01", the port digit, and a one-letter action.
            _reader.StxEtxRequest("EE01" + _intf.ToString("X1") + "o");
        }

        /// <summary>
        /// Closes the port
        /// </summary>
        public void Close()
        {
            _reader.StxEtxRequest("EE01" + _intf.ToString("X1") + "c");
        }

        /// <summary>
        /// Writes characters to the UART
        /// </summary>
        /// <param name="data">string to be transmitted</param>
        /// <param name="crlf">if true a "\r\n" will be appended to the data-string</param>
        public void Write(string data, bool crlf=false)
        {
            // Each char is sent as at least two hex digits; chars above 0xFF give longer groups
            // and shift the data.
            _reader.StxEtxRequest("EE01" + _intf.ToString("X1") + "w" + ConvertToHex(data + (crlf ? "\r\n" : "")));
        }

        /// <summary>
        /// Writes characters to the UART
        /// </summary>
        /// <param name="data">data to be transmitted</param>
        public void Write(byte[] data)
        {
            _reader.StxEtxRequest("EE01" + _intf.ToString("X1") + "w" + ConvertToHex(data));
        }

        /// <summary>
        /// Reads data from the UART input buffer
        /// </summary>
        /// <returns>All available data</returns>
        public string Read()
        {
            StringBuilder builder = new StringBuilder();
            // After the four-character header, each two hex digits is one byte, e.g. "41" becomes
            // 'A'; an odd trailing digit is ignored.
            string tmp = _reader.StxEtxRequest("EE01" + _intf.ToString("X1") + "r");
            // [4, length()-1]
            for (int i = 0; i < (tmp.Length - 4) / 2; i++)
            {
                builder.Append((char)Int32.Parse(tmp.Substring(4 + 2 * i, 2), System.Globalization.NumberStyles.HexNumber));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Sets the baud-rate.
        /// </summary>
        /// <param name="baud">the new baud-rate</param>
        /// <remarks>Baud-Rates not supported by the Device will be mapped to the next lower supported rate</remarks>
        public void SetBaudrate(int baud)
        {
            // The rate is sent in decimal text, unlike the hex used elsewhere.
            _reader.StxEtxRequest("EE01" + _intf.ToString("X1") + "b" + baud);
        }

        /// <summary>
        /// Changes the framing but note that the baudrate may not be set in this method's invocation.
        /// </summary>
        /// <param name="format">a string 3 chars long. Valid values:
        /// <para>'5','6','7','8' - number of data-bits</para>
        /// <para>'e', 'o', 'n' - parity ('even', 'odd', 'none')</para>
        /// <para>'1', '2' - number of stop bits</para>
        /// </param>
        /// <example><para>"8n1" is 8 Data-Bits, no parity, 1 stop bit</para>
        /// <para>"7e2" is 7 Data-Bits, even parity, 2 stop bits</para></example>
        /// <remarks>Framings not supported by the device will be mapped the "next lower" framing: 8 -> 5, 2 -> 1</remarks>
        public void SetFraming(string format)
        {
            // The framing text is sent without being checked here.
            _reader.StxEtxRequest("EE01" + _intf.ToString("X1") + "f" + format);
        }

        // Internal Stuff
        private int _intf;
        private Reader _reader;
        private string ConvertToHex(string data)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char c in data)
            {
                builder.Append(((int)c).ToString("X2"));
            }
            return builder.ToString();
        }

        private string ConvertToHex(byte[] data)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in data)
            {
                builder.Append(((int)b).ToString("X2"));
            }
            return builder.ToString();
        }

    }
}
