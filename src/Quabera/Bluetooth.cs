/*
 * Wraps a Reader to query Bluetooth state: whether a PC is connected, releasing the connection,
 * and whether the device is a base station along with its info and serial number. Base-station
 * detection runs once, on the first call to IsBaseStation or to any member that goes through it.
 * It caches the info and serial number in fields that the other members then read. Any exception
 * during detection is taken to mean the reader is not a base station.
 */
using System.Collections.Generic;

namespace Quabera
{
    public class Bluetooth
    {
        private readonly Reader _reader;
        DeviceInfo _BaseStationInfo;
        SerialNumber _BaseStationSerialNumber;

        /// <summary>
        /// Cached detection result; it has meaning only once _isInit_IsBaseStation is true.
        /// </summary>
        bool _IsBaseStation = false;
        bool _isInit_IsBaseStation = false;

        internal Bluetooth(Reader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Checks if a PC is connected via Bluetooth
        /// </summary>
        public bool IsConnected()
        {
            string resp = _reader.StxEtxRequest("103ef");
            // Skips the first four response characters; the PC counts as connected only if the
            // rest is exactly "01".
            return resp.Substring(4).Equals("01");
        }

        /// <summary>
        /// Check if this reader is actually a Bluetooth Base-Station.
        /// </summary>
        public bool IsBaseStation()
        {

            if (_isInit_IsBaseStation) return _IsBaseStation;
            // Set before the requests run, so a failed detection is cached as false and never
            // retried for this instance.
            _isInit_IsBaseStation = true;

            try
            {
                string resp = _reader.StxEtxRequest("BBBB102D");
                // A response of six characters or fewer leaves _BaseStationInfo null while
                // detection still counts as successful.
                if (resp.Length > 6) _BaseStationInfo = new DeviceInfo(resp);
                _BaseStationSerialNumber = GetBaseStationSerialNumber();
                _IsBaseStation = true;
            }
            catch { return false; }

            return true;


        }

        /// <summary>
        /// Releases the Bluetooth Connection
        /// </summary>
        public void ConnectionRelease()
        {
            _reader.StxEtxRequest("103d");
        }

        /// <summary>
        /// Gets the Name of the Base-Station if applicable
        /// </summary>
        /// <returns>null if not applicable</returns>
        public string BaseStationName
        {
            get
            {
                DeviceInfo info = BaseStationInfo();
                return info != null ? info.Name : null;
            }
        }


        private SerialNumber GetBaseStationSerialNumber()
        {
            string resp = _reader.StxEtxRequest("BBBB1019");
            return new SerialNumber(resp.Substring(4));
        }

        /// <summary>
        /// Gets the Serial number of the Base-Station if applicable
        /// </summary>
        public SerialNumber BaseStationSerialNumber
        {
            get
            {
                // Runs detection if needed; the field stays null when detection failed.
                IsBaseStation();
                return _BaseStationSerialNumber;
            }
        }

        /// <summary>
        /// Gets the Name and the Version of the Bluetooth Base-Station if applicable
        /// </summary>
        public DeviceInfo BaseStationInfo()
        {
            if (IsBaseStation()) return _BaseStationInfo;

            return null;

        }

        public List<string[]> BaseStationEnhancedInfo()
        {
            var infos = new List<string[]>();


            if (IsBaseStation())
            {
                // An exception stops adding rows, but the rows already added are kept and
                // returned.
                try
                {
                    infos.Add(new string[] { "Name", _BaseStationInfo.Name });
                    infos.Add(new string[] { "Serial No", _BaseStationSerialNumber.ToString() });
                    infos.Add(new string[] { "SW-Version", _BaseStationInfo.Version });



                    bool connected = IsConnected();
                    
                    infos.Add(new string[] { "Connection Status", connected ? "connected" : "not connected" });

                    if (connected)
                    {
                        Quabera.DeviceInfo connectedInfo = _reader.SystemControl.ReadDeviceInfo(false);
                        infos.Add(new string[] { "Connected Device", connectedInfo.Name });
                        
                    }
                }
                catch
                {
                }
            }

            return infos;
        }
    }
}
