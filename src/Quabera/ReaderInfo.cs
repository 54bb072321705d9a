using System;
using System.Collections.Generic;

namespace Quabera
{
    /// <summary>
    /// Collects data in form of name-value strings about a reader (f.e. firmware version, serial number)
    /// </summary>
    public class ReaderInfo
    {
        #region Fields and Properties
        /// <summary>
        /// The reader
        /// </summary>
        private readonly Reader _reader;
        /// <summary>
        /// Contains the reader info as list of name-value string arrays (each array contains one name-value pair)
        /// </summary>
        public List<string[]> InfoAsNameValueStrings { get; private set; }

        /// <summary>
        /// The name of the reader
        /// </summary>
        public string Name { get { return _reader.Name; } }

        /// <summary>
        /// The firmware version of the reader
        /// </summary>
        public string FirmwareVersion { get { return _reader.Version; } }

        /// <summary>
        /// The serial number of the reader
        /// </summary>
        public SerialNumber SerialNumber { get; private set; }

        /// <summary>
        /// The type of connection
        /// </summary>
        public ConnectionType TypeOfActiveConnection { get { return _reader.ConnectionType; } }

        /// <summary>
        /// The current antenna port configuration
        /// </summary>
        public PortConfiguration PortConfiguration { get; private set; }

        /// <summary>
        /// The status of the multiplexer. Will be null if the reader does not support multiplexing.
        /// </summary>
        public MuxStep? AntennaMuxStatus { get; private set; }

        /// <summary>
        /// The current tag buffer item count. Will be null if the reader does not support tag buffering.
        /// </summary>
        public ushort? TagBufferCurrentItemCount { get; private set; }

        /// <summary>
        /// The current SmartRead configuration. Will be null if the reader does not support SmartRead.
        /// </summary>
        public string SelectedSmartReadConfiguration { get; private set; }

        /// <summary>
        /// The current battery level (will be null if the current reader does not support battery management)
        /// </summary>
        public short? BatteryChargeLevel { get; private set; }

        public NetworkInterfaceConfig NetworkInterfaceConfig { get; private set; }
        #endregion

        /// <summary>
        /// Creates an info object for the specified reader
        /// </summary>
        /// <param name="reader">The reader to read the info from</param>
        public ReaderInfo(Reader reader)
        {
            // With a null reader no fields are set and InfoAsNameValueStrings stays null, so
            // ToString throws on such an instance.
            if (reader != null)
            {
                _reader = reader;
                // Init must run first because the list is built from the properties it fills.
                Init();
                InfoAsNameValueStrings = ToListOfNameValueStrings();
            }
        }

        /// <summary>
        /// Reads all required data from reader
        /// </summary>
        private void Init()
        {
            try
            {
                // Nothing is read unless the connection succeeds; every property then keeps its
                // default and the info list comes out empty.
                if (_reader.DeviceConnect())
                {
                    SerialNumber = _reader.SystemControl.ReadSerial();
                    PortConfiguration = _reader.PeripheryControl.GetPortConfiguration();
                    // Optional queries are guarded by capability checks, so properties for
                    // unsupported features stay null and are left out of the list.
                    if (_reader.Supports.Function(0x1037))
                    {
                        NetworkInterfaceConfig = _reader.SystemControl.GetNetworkInterfaceConfiguration();
                    }
                    if (_reader.Supports.Multiplexer)
                    { 
                        AntennaMuxStatus = _reader.PeripheryControl.GetAntennaMuxStatus();
                    }
                    if (_reader.Supports.Tagbuffer)
                    {
                        TagBufferCurrentItemCount = _reader.Tagbuffer.GetItemCount();
                    }
                    if (_reader.Supports.SmartRead)
                    {
                        SelectedSmartReadConfiguration = _reader.SmartRead.QueryConfiguration();
                    }
                    if (_reader.Supports.Function(0xF002))
                    {
                        try
                        {
                            // The battery level is read as four characters starting after the
                            // first four characters of the reply; any parse or request failure
                            // leaves it null.
                            BatteryChargeLevel = short.Parse(_reader.StxEtxRequest("F002").Substring(4, 4));
                        }
                        catch (Exception)
                        {
                            // By design - catch away
                        }
                    }
                }
            }
            catch (StxEtxChecksumException)
            {
                // reading reader info is not critical, so catch TX/RX exceptions away
            }
            catch (StxEtxFramingException)
            {
                // same here
            }
        }

        /// <summary>
        /// Converts the reader info to a list of name-value strings
        /// </summary>
        /// <returns>The reader info as list of name-value string arrays</returns>
        private List<string[]> ToListOfNameValueStrings()
        {
            var result = new List<string[]>();
            // Serial number and port configuration are left out when Init could not read them (the
            // port configuration then has no power steps).
            if (_reader.IsConnected)
            {
                result.Add(new[] { "Name", Name });
                if (SerialNumber != null)
                    result.Add(new[] { "Serial No", SerialNumber.Serial.ToString() });
                result.Add(new[] { "SW-Version", FirmwareVersion });
                if (AntennaMuxStatus != null)
                {
                    result.Add(new[] { "Multiplexer status", AntennaMuxStatus.Value.ToString() });
                }
                if (PortConfiguration.MilliwattPerPWRStep != null)
                    result.AddRange(PortConfiguration.ToList());
                if (TagBufferCurrentItemCount != null)
                {
                    result.Add(new[] { "SW-TagCount", TagBufferCurrentItemCount.Value.ToString() });
                }
                if (SelectedSmartReadConfiguration != null)
                {
                    result.Add(new[] { "SW-active SmartRead configuration", SelectedSmartReadConfiguration});
                }
                if (BatteryChargeLevel != null)
                    result.Add(new[] { "Battery", BatteryChargeLevel.Value + " %" });
            }
            return result;
        }

        /// <summary>
        /// Converts the reader info to a string
        /// </summary>
        /// <returns>The reader info as string</returns>
        public override string ToString()
        {
            var readerInfoStr = "";
            // Each entry becomes "name : value" followed by CRLF.
            for (var i = 0; i < InfoAsNameValueStrings.Count; i++)
            {
                readerInfoStr += InfoAsNameValueStrings[i][0] + " : " + InfoAsNameValueStrings[i][1] + "\r\n";
            }
            return readerInfoStr;
        }
    }
}
