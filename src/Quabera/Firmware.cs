/*
 * Reads the name, version, author and build number of the running main firmware and, when present,
 * of the running interface firmware. Every public property calls init, which queries the device
 * once on first access and stores the results in the backing fields; later reads return the cached
 * strings. Interface data comes from one request and main data from a second. Both are decoded
 * from fixed character offsets in the hex response.
 */
using System;
using System.Text;

namespace Quabera
{
    public class Firmware
    {
        private string _RunningMainName = "";
        public string RunningMainName
        {
            get { init(); return _RunningMainName; }
        }

        private string _RunningMainVersion = "";
        public string RunningMainVersion
        {
            get { init(); return _RunningMainVersion; }
        }

        private string _RunningMainAuthor = "";
        public string RunningMainAuthor
        {
            get { init(); return _RunningMainAuthor; }
        }

        private string _RunningMainBuildNo = "";
        public string RunningMainBuildNo
        {
            get { init(); return _RunningMainBuildNo; }
        }




        private string _RunningInterfaceVersion = "";
        public string RunningInterfaceVersion
        {
            get { init(); return _RunningInterfaceVersion; }
        }

        private string _RunningInterfaceName = "";
        public string RunningInterfaceName
        {
            get { init(); return _RunningInterfaceName; }
        }

        private string _RunningInterfaceAuthor = "";
        public string RunningInterfaceAuthor
        {
            get{ init(); return _RunningInterfaceAuthor;}
        }

        private string _RunningInterfaceBuildNo = "";
        public string RunningInterfaceBuildNo
        {
            get { init(); return _RunningInterfaceBuildNo; }
        }

        /// <summary>
        /// Stays false when the device reports the interface query as not supported.
        /// </summary>
        private bool _HasRunningInterfaceFW = false;
        public bool HasRunningInterfaceFW
        {
            get { init(); return _HasRunningInterfaceFW; }
        }




        private readonly Reader _reader;
        bool isInit = false;

        internal Firmware(Reader reader)
        {
            _reader = reader;
        }

        private void init()
        {
            if (isInit) return;

            String resp;
            bool not_supported = false;

            // Set before any request, so an init that fails or rethrows is not repeated; fields it
            // never reached stay empty strings.
            isInit = true;

            try
            {
                // The result and any error of this first request are discarded.
                _reader.StxEtxRequest("0000");
            }
            catch { }




            try
            {
                resp = _reader.StxEtxRequest("E028c");


                // Set before decoding, so it is true even if a later offset read throws.
                _HasRunningInterfaceFW = true;


                // The bytes at hex offsets 28 and 30 become major.minor in decimal, e.g. "01" and
                // "0A" give "1.10".
                _RunningInterfaceVersion = Convert.ToInt32(resp.Substring(28, 2), 16).ToString("") + "." + Convert.ToInt32(resp.Substring(30, 2), 16).ToString("");
                // Thirty-two hex characters decode to 16 ASCII bytes, with NUL padding removed.
                _RunningInterfaceName = Encoding.ASCII.GetString(HexToBytes(resp.Substring(60, 32))).Replace("\0", "");
                _RunningInterfaceAuthor = Encoding.ASCII.GetString(HexToBytes(resp.Substring(196, 16))).Replace("\0", "");
                // When bit 0x80 of the byte at offset 24 is set, the two build bytes are swapped
                // before parsing, so "3412" gives 0x1234 = 4660; otherwise "3412" reads as 0x3412
                // = 13330.
                if ((Convert.ToInt32(resp.Substring(24, 2), 16) & 0x80) != 0) _RunningInterfaceBuildNo = Convert.ToInt32(resp.Substring(34, 2) + resp.Substring(32, 2), 16).ToString("");
                else _RunningInterfaceBuildNo = Convert.ToInt32(resp.Substring(32, 4), 16).ToString("");
            }
            catch (StxEtxException ex)
            {
                // Device will return "Error occured" if not supported

                if (ex.Code == StxEtxError.FunctionNotSupported)
                {
                }
                else if (ex.Code == StxEtxError.DeviceNotReady)
                {
                    //wurde ein neues FW geladen aber noch nicht neu gebootet,
                    //macht z.B. 3s.
                    not_supported = true;
                }
                else
                {
                    // Other errors propagate; because isInit is already true, the main-firmware
                    // fields stay empty for this instance.
                    throw;
                }



            }

            // Skipped only after DeviceNotReady; after FunctionNotSupported the main firmware is
            // still queried.
            if (!not_supported)
            {

                // Uses the same layout as the interface response, so the offsets below mirror
                // those above.
                resp = (_reader.StxEtxRequest("E018c"));

                _RunningMainVersion = Convert.ToInt32(resp.Substring(28, 2), 16).ToString("") + "." + Convert.ToInt32(resp.Substring(30, 2), 16).ToString("");
                _RunningMainName = Encoding.ASCII.GetString(HexToBytes(resp.Substring(60, 32))).Replace("\0", "");
                _RunningMainAuthor = Encoding.ASCII.GetString(HexToBytes(resp.Substring(196, 16))).Replace("\0", "");
                if ((Convert.ToInt32(resp.Substring(24, 2), 16) & 0x80) != 0) _RunningMainBuildNo = Convert.ToInt32(resp.Substring(34, 2) + resp.Substring(32, 2), 16).ToString("");
                else _RunningMainBuildNo = Convert.ToInt32(resp.Substring(32, 4), 16).ToString("");
            }

        }

        private static byte[] HexToBytes(String input)
        {
            // Two hex characters per byte, e.g. "4142" gives {0x41, 0x42}; an odd trailing
            // character is dropped by the integer division.
            byte[] s = new byte[input.Length / 2];
            for (int i = 0; i < s.Length; i++)
            {
                s[i] = Convert.ToByte(input.Substring(2 * i, 2), 16);
            }
            return s;
        }
    }
}
