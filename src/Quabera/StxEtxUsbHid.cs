using System;

namespace Quabera
{
    /// <summary>
    /// Represents the HID USB device (keyboard) on a Quabera device running Calvitec Linux.
    /// </summary>
    /// <remarks>Only available if the HID device is configured as an USB keyboard (use <see cref="Linux.ConfigureUsbHidDevice"/>)</remarks>
    public class StxEtxUsbHid
    {
        // ***** constructor
        internal StxEtxUsbHid(Reader reader) { _reader = reader; }

        /// <summary>
        /// Sets the keyboard layout.
        /// </summary>
        /// <param name="keyboardLayout">new keyboard layout language (2 characters, e.g. "en")</param>
        public void SetKeyboardLayout(string keyboardLayout)
        {
            // The layout code is sent unchecked.
            _reader.StxEtxRequest("EE02l" + keyboardLayout);
        }

        /// <summary>
        /// Writes characters to the USB it's interpreted as keyboard data.
        /// </summary>
        /// <param name="data">string to be transmitted</param>
        /// <param name="crlf">if true a "\r\n" will be appended to the data-string</param>
        public void Write(string data, bool crlf=false)
        {
            // The string is hex-encoded before sending.
            String buffer = StringUtil.StringToHexStr(data + (crlf ? "\r\n" : ""));
            _reader.StxEtxRequest("EE02w" + buffer);
        }

        private readonly Reader _reader;
    }
}
