/*
 * Parses a reader's identification response into a name, a version and an interface flag. The
 * parser is chosen by the response's four-character prefix; any other prefix leaves all three at
 * null, null and false.
 */
namespace Quabera
{
    public class DeviceInfo
    {
        bool _isinterface;
        string _name;
        string _version;

        internal DeviceInfo(string src)
        {
            if (src.StartsWith("102D")) Parse102DResponse(src);
            else if (src.StartsWith("1001")) Parse1001Response(src);
        }

        public bool IsInterface
        {
            get { return _isinterface; }
        }
        public string Name
        {
            get { return _name; }
        }
        public string Version
        {
            get { return _version; }
        }
        public override string ToString()
        {
            // Gives e.g. "TM20 (v1.2)".
            return _name + " (v" + _version + ")";
        }

        /// <summary>
        /// Drops the prefix and splits on '/'. The first field marks an interface when its
        /// characters from index 3 on are exactly "X". The version field "0102" becomes "1.02".
        /// </summary>
        void Parse1001Response(string src)
        {
            /*
             * TG/VDK
             * 3332/0102/@TM30 Radio Interface/PIC16F/MCLR10/@xxxxxxxx/@xxxxxxxx/@xxxxxxxx
             *
             * TG/VDK
             * 3332/0102/TL30/PIC16F/MCLR10/@xxxxxxxx/@xxxxxxxx/@xxxxxxxx
             */

            string[] pars = src.Substring(4).Split('/');

            //Name
            _isinterface = pars[0].Substring(3) == "X";
            if (_isinterface) _name = pars[2]; //for interfaces
            else _name = pars[0];//for transponder readers

            _name = _name.Trim();

            //Version
            _version = pars[1].Substring(0, 2).TrimStart('0') + "." + pars[1].Substring(2, 2); ;
        }

        /// <summary>
        /// Skips the prefix and its slash, so "102D/TM20/1.2/INTF/..." gives name "TM20", version
        /// "1.2" and IsInterface true.
        /// </summary>
        void Parse102DResponse(string src)
        {
            /*
            TG/VDK
            102D/TM20/1.2/INTF/@TM20 Radio Interface                           

            TG/VDK
            102D/TM30/1.0/T/@TM30 Radio Interface                           
            */

            string[] pars = src.Substring(5).Split('/');

            //Name
            _name = pars[0];


            //Version
            _version = pars[1];

            //is it interface or not?
            if (pars.Length > 2) _isinterface = pars[2].Contains("INTF");
            else _isinterface = false;
        }
    }
}
