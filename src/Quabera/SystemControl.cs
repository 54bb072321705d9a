using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Quabera
{
    /// <summary>
    /// System commands of a reader: identity, settings, line speed, network and reset.
    /// </summary>
    public class SystemControl
    {
        private readonly Reader _reader;

        internal SystemControl(Reader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Reads name and version; legacy asks with the older 1001 request instead of 102D.
        /// </summary>
        public DeviceInfo ReadDeviceInfo(bool legacy)
        {
            return new DeviceInfo(_reader.StxEtxRequest(legacy ? "1001" : "102D"));
        }

        /// <summary>
        /// Throws StxEtxException or TimeoutException when the reader does not answer.
        /// </summary>
        public void InterfaceTest()
        {
            _reader.StxEtxRequest("0000");
        }

        /// <summary>
        /// Tells the reader to switch its line to the given rate.
        /// </summary>
        public void SetBaudRate(int baud)
        {
            _reader.StxEtxRequest("1003" + baud.ToString("X8"));
        }

        public SerialNumber ReadSerial()
        {
            return new SerialNumber(_reader.StxEtxRequest("1019").Substring(4));
        }

        public NetworkInterfaceConfig GetNetworkInterfaceConfiguration()
        {
            return NetworkInterfaceConfig.CreateFromStxEtxRespData(_reader.StxEtxRequest("1037").Substring(4));
        }

        /// <summary>
        /// The reply lists the supported function numbers, four hex digits each.
        /// </summary>
        public ushort[] GetSupportedFunctionNumbers()
        {
            string list = _reader.StxEtxRequest("1004").Substring(4);
            var result = new List<ushort>();
            for (int pos = 0; pos + 4 <= list.Length; pos += 4)
            {
                result.Add(Util.GetUShort(list, pos));
            }
            return result.ToArray();
        }

        public bool IsSupportedFunction(int function)
        {
            return GetSupportedFunctionNumbers().Contains((ushort)function);
        }

        public TagType GetSupportedTagTypes()
        {
            return (TagType)uint.Parse(_reader.StxEtxRequest("1006").Substring(4, 8), NumberStyles.HexNumber);
        }

        /// <summary>
        /// Changes a setting in the reader's working set; FreezeCurrentSettings keeps it.
        /// </summary>
        public void EditSystemSetting(byte key, ushort value)
        {
            _reader.StxEtxRequest("102b" + key.ToString("X2") + value.ToString("X4"));
        }

        public void FreezeCurrentSettings()
        {
            _reader.StxEtxRequest("102E");
        }

        /// <summary>
        /// Restarts the reader, closes the link and gives the reader the time to come back.
        /// </summary>
        public void Reset(int ms)
        {
            _reader.StxEtxRequest("1000");
            _reader.Close();
            Thread.Sleep(ms);
        }

        /// <summary>
        /// Restarts the reader and looks for it again under its connection type; null when it is
        /// not found within the given retries.
        /// </summary>
        public Device ResetAndRediscoverDevice(int resetTime, int retries, int searchTimeout)
        {
            Device device = _reader.Device;
            Reset(resetTime);
            if (device == null)
            {
                return null;
            }
            for (int i = 0; i <= retries; i++)
            {
                foreach (Device found in Reader.GetPorts(device.Type, searchTimeout))
                {
                    if (found.Target == device.Target || (device.Name != null && found.Name == device.Name))
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }
}
