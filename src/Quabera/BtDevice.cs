using System.Collections.Generic;

namespace Quabera
{
    /// <summary>
    /// A Bluetooth device in reach of a base station, which connects the station's link to it.
    /// </summary>
    public class BtDevice
    {
        private readonly Reader _baseStation;
        private readonly string _address;
        private readonly string _name;

        private BtDevice(Reader baseStation, string address, string name)
        {
            _baseStation = baseStation;
            _address = address;
            _name = name;
        }

        /// <summary>
        /// The station's scan reply lists the devices as address (12 hex digits) and name,
        /// separated by ';'.
        /// </summary>
        public static List<BtDevice> GetBtDevices(Reader baseStation)
        {
            var result = new List<BtDevice>();
            string list = baseStation.StxEtxRequest("BBBB103a").Substring(4);
            foreach (string entry in list.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                result.Add(new BtDevice(baseStation, entry.Substring(0, 12), entry.Substring(12)));
            }
            return result;
        }

        public void Connect()
        {
            _baseStation.StxEtxRequest("BBBB103b" + _address);
        }

        public override string ToString()
        {
            return _name + " (" + _address + ")";
        }
    }
}
