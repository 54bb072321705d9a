/*
 * Finds devices on the local network over UDP. SearchNetworkStart creates one instance for each
 * IPv4 address of every Ethernet or Wi-Fi interface that is up. Each instance binds a socket to
 * that address, sends the fixed request datagram twice and starts a thread that collects replies.
 * Each reply becomes a Device and is raised through the private DeviceFound event, whose handler
 * keeps one Device per sender address. The receive thread closes the socket when a receive fails,
 * for example after a quiet period as long as the timeout. SearchNetworkEnd must get the list from
 * SearchNetworkStart; it joins every thread and concatenates their results.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Net.NetworkInformation;
using System.Threading;
using System.Net;

namespace Quabera
{
    /// <summary>
    /// Finds devices within LAN by sending simple multicast packet.
    /// Use as follows. SearchNetworkStart() - begins multicast search (non-blocking)
    /// SearchNetworkEnd() - returns results collected (blocking).
    /// </summary>    
    class NetworkDiscovery
    {
        private const UInt16 MULTICAST_PORT = 2362;
        private const string MULTICAST_IP = "224.0.5.128";   
        private Thread _thread;
        private Socket _socket;
        private IPAddress _local;
        private List<Device> _results;
        /// <summary>
        /// The constructor always overwrites this default with its timeout argument.
        /// </summary>
        private int _timeout = 5000;

        private const int MULTICAST_TTL = 2;
        /// <summary>
        /// The request datagram that StartSearch sends twice to the discovery address.
        /// </summary>
        private byte[] MULTICAST_DATA = new byte[]
        {
        0x53, 0x43, 0x45, 0x4d, //Header
        0x02,   //command
        0x00, 0x00, 0x00 //Reserved
        };

        private delegate void DeviceFoundHandler(Device result);
        private event DeviceFoundHandler DeviceFound;

        /// <summary>
        /// Construction binds the socket, sets the receive timeout that later ends the receive
        /// loop, and starts the search at once. A finished instance only needs FinishSearch.
        /// </summary>
        public NetworkDiscovery(IPAddress local, int timeout)
        {
            this.DeviceFound += discovery_DeviceFound;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            IPEndPoint ipLocal = new IPEndPoint(local, MULTICAST_PORT);

            // ReuseAddress must be set before Bind so that several instances can bind the same
            // discovery port.
            _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            _socket.Bind(ipLocal);
            _timeout = timeout;
            _socket.ReceiveTimeout = _timeout;

            _local = local;

            _results = new List<Device>();

            StartSearch();
        }

        private Thread StartSearch()
        {
	        // When the QUABERA_DISCOVERY_ADDRESS environment variable is set, it replaces the
	        // multicast group as the target. If it is not a valid address, IPAddress.Parse throws
	        // FormatException out of the constructor.
	        IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable("QUABERA_DISCOVERY_ADDRESS") ?? MULTICAST_IP), MULTICAST_PORT);
            EndPoint remoteEP = ipEndPoint;
            
            _socket.SendTo(MULTICAST_DATA, 0, MULTICAST_DATA.Length, SocketFlags.None, remoteEP);
            _socket.SendTo(MULTICAST_DATA, 0, MULTICAST_DATA.Length, SocketFlags.None, remoteEP);

            // The receive loop runs on its own thread, so the constructor returns without waiting
            // for replies.
            _thread = new Thread(new ThreadStart(SearchWait));
            _thread.Name = "MulticastThread";
            _thread.Start();
            return _thread;
        }

        private void SearchWait()
        {
            while (true)
            {
                Byte[] data;

                IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, MULTICAST_PORT);
                EndPoint remoteEP = ipEndPoint;

                Byte[] buf = new Byte[64];
                Int32 len;
                try
                {
                    // ReceiveFrom fills remoteEP with the sender. Each reply restarts the wait,
                    // and any exception (the ReceiveTimeout expiring included) ends the loop.
                    len = _socket.ReceiveFrom(buf, 64, SocketFlags.None, ref remoteEP);
                }
                catch
                {
                    break;
                }

                //Parse response
                Device dreader = new Device();
                IPAddress ip = ((IPEndPoint)remoteEP).Address;
                // Byte 7 of the reply selects how the rest is read, and bytes 0 to 5 become the
                // MAC address.
                int type = buf[7];

                dreader.Address = ip;
                data = new Byte[6];
                Array.Copy(buf, 0, data, 0, 6);

                dreader.Mac = new PhysicalAddress(data);
                dreader.Type = ConnectionType.TcpIp;

                switch (type)
                {
                    case 1:
                        if (len == 32)
                        {
                            data = new Byte[7];
                            Array.Copy(buf, 8, data, 0, 7);
                            dreader.Name = Encoding.ASCII.GetString(data);
                            dreader.Name = dreader.Name.Trim();
                            // The two bytes at offsets 18 and 19 are appended as hex, so 0x0A and
                            // 0x3F add "-0A3F" to the trimmed name.
                            dreader.Name += "-" + buf[18].ToString("X2") + buf[19].ToString("X2");                            
                            // This is byte 3 of the name copy, that is buf[11].
                            dreader.ReaderType = (ReaderType)data[3];
                        }
                        break;
                    case 2:
                        if (len == 64)
                        {
                            try
                            {
                                data = new Byte[56];
                                // This copies bytes 8 to 63, and the text ends at the first NUL.
                                // Parse errors are swallowed, so the Device then keeps only
                                // address, MAC and type.
                                Array.Copy(buf, 8, data, 0, buf.Length - 8);

                                dreader.ParseSerialString(Encoding.ASCII.GetString(data).Split(new char[1] { '\0' }, 2)[0]);
                            }
                            catch { }
                        }
                        break;
                }

                // Replies of any other type or length are still raised, carrying address, MAC and
                // type only.
                if (DeviceFound != null)
                    DeviceFound(dreader);
            }

            // The receiving thread closes the socket itself, so each instance searches only once.
            _socket.Close();
        }

        private List<Device> FinishSearch()
        {
            // This blocks until the receive loop has ended, after which _results is no longer
            // written.
            _thread.Join();
            return _results;
        }

        /// <summary>
        /// This runs on the receiving thread. The first reply from an address wins and later ones
        /// from the same address are dropped.
        /// </summary>
        void discovery_DeviceFound(Device result)
        {
            bool add = true;
            foreach (Device item in _results)
            {
                if (item.Address.Equals(result.Address))
                    add = false;
            }
            if (add)
                _results.Add(result);
        }

        public static List<NetworkDiscovery> SearchNetworkStart(int timeout = 1000)
        {
            List<NetworkDiscovery> Discoveries = new List<NetworkDiscovery>();
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            // Only Ethernet or Wi-Fi interfaces that are up are used, and each of their IPv4
            // unicast addresses gets its own instance and socket.
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if ((item.NetworkInterfaceType == NetworkInterfaceType.Ethernet) ||
                    (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                {
                    IPInterfaceProperties adapterProperties = item.GetIPProperties();
                    if (item.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                Discoveries.Add(new NetworkDiscovery(ip.Address, timeout));
                        }
                    }
                }
            }
            return Discoveries;
        }

        /// <summary>
        /// Threads are joined in list order. A device heard through two local addresses appears
        /// once per instance, because results are not merged across instances.
        /// </summary>
        public static List<Device> SearchNetworkEnd(List<NetworkDiscovery> discoveries)
        {
            List<Device> result = new List<Device>();
            foreach (NetworkDiscovery item in discoveries)
            {
                result.AddRange(item.FinishSearch());
            }

            return result;
        }
    }
}
