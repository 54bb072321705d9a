using System.Globalization;
using System.Net;

namespace Quabera
{
    /// <summary>
    /// The network configuration a reader is running with.
    /// </summary>
    public class NetworkInterfaceConfig
    {
        public NetworkInterfaceConfig(bool isDhcp)
        {
            IsDhcp = isDhcp;
        }

        public bool IsDhcp { get; private set; }
        public IPAddress IpAddress { get; private set; }
        public IPAddress NetworkMask { get; private set; }
        public IPAddress DefaultGateway { get; private set; }

        /// <summary>
        /// The data is the DHCP flag as two hex digits, then address, mask and gateway as eight
        /// hex digits each, first octet first.
        /// </summary>
        public static NetworkInterfaceConfig CreateFromStxEtxRespData(string data)
        {
            return new NetworkInterfaceConfig(data.Substring(0, 2) != "00")
            {
                IpAddress = ParseAddress(data, 2),
                NetworkMask = ParseAddress(data, 10),
                DefaultGateway = ParseAddress(data, 18)
            };
        }

        private static IPAddress ParseAddress(string data, int pos)
        {
            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                bytes[i] = byte.Parse(data.Substring(pos + 2 * i, 2), NumberStyles.HexNumber);
            }
            return new IPAddress(bytes);
        }
    }
}
