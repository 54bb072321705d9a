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
                IpAddress = new IPAddress(StringUtil.HexStrToByteArray(data.Substring(2, 8))),
                NetworkMask = new IPAddress(StringUtil.HexStrToByteArray(data.Substring(10, 8))),
                DefaultGateway = new IPAddress(StringUtil.HexStrToByteArray(data.Substring(18, 8)))
            };
        }
    }
}
